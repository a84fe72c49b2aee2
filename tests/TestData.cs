using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using Common.DataBase;
using ZYUtilTools;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// A hospital of its own for one test: a department, a doctor and one schedule with its time points.
    /// </summary>
    public class Fixture
    {
        public string HospitalId, HospitalMark, DeptId, DeptCode, DeptName, DocId, DocCode, DocName;
        public int ScheduleId;
        public DateTime WorkDate;
        public List<int> TimeDianIds = new List<int>();
    }

    public static class TestData
    {
        private static int counter;

        private static readonly List<Process> stubs = new List<Process>();

        /// <summary>
        /// A name no other test uses in this database.
        /// </summary>
        public static string Unique(string prefix)
        {
            return prefix + DateTime.Now.ToString("HHmmss") + (++counter);
        }

        public static void Exec(string sql, params object[] args)
        {
            Transfer.Execute(sql, args);
        }

        public static object Scalar(string sql, params object[] args)
        {
            return Transfer.Scalar(sql, args);
        }

        public static DateTime Now
        {
            get { return DataBaseInfo.GetDataBaseNow(); }
        }

        /// <summary>
        /// Cycle 1 is 上午 08:00-12:00 and cycle 2 下午 14:00-17:30.
        /// </summary>
        public static void EnsureCycles()
        {
            Exec("INSERT INTO MASSUN.REGISTER_CYCLE (CYCLE_ID, CYCLE_NAME, CYCLE_START, CYCLE_END) VALUES (1, '上午', '08:00', '12:00'), (2, '下午', '14:00', '17:30') ON CONFLICT DO NOTHING");
        }

        /// <summary>
        /// A new hospital, department and doctor with a schedule daysAhead days from the database's today
        /// in the given cycle, with a time point at each of the given times (08:00, 08:30, 09:00 if none).
        /// </summary>
        public static Fixture NewFixture(int daysAhead = 1, int cycleId = 1, params string[] times)
        {
            EnsureCycles();
            Fixture f = new Fixture();
            f.HospitalId = Unique("H");
            f.HospitalMark = Unique("HM");
            f.DeptId = Unique("D");
            f.DeptCode = Unique("DC");
            f.DeptName = "内科" + f.DeptCode;
            f.DocId = Unique("U");
            f.DocCode = Unique("UC");
            f.DocName = "张医生" + f.DocCode;
            f.WorkDate = Now.Date.AddDays(daysAhead);
            Exec("INSERT INTO MASSUN.HOSPITAL (HOSPITAL_ID, HOSPITAL_MARK, HOSPITAL_NAME) VALUES (@p0, @p1, '测试医院')", f.HospitalId, f.HospitalMark);
            Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME) VALUES (@p0, @p1, @p2, @p3)", f.DeptId, f.HospitalId, f.DeptCode, f.DeptName);
            Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME, POST_TITLE_NAME) VALUES (@p0, @p1, @p2, @p3, @p4, '主任医师')", f.DocId, f.HospitalId, f.DeptId, f.DocCode, f.DocName);
            f.ScheduleId = AddSchedule(f, f.WorkDate, cycleId, times.Length == 0 ? new[] { "08:00", "08:30", "09:00" } : times);
            return f;
        }

        /// <summary>
        /// Another schedule of the fixture's doctor; its time point ids are added to f.TimeDianIds.
        /// </summary>
        public static int AddSchedule(Fixture f, DateTime workDate, int cycleId, params string[] times)
        {
            int scheduleId = Convert.ToInt32(Scalar("INSERT INTO MASSUN.WATCH_SCHEDULE (DEPT_ID, USER_SYS_ID, WORK_DATE, CYCLE_ID, APPOINTMENT_LIMITS, PRICE_SECOND) VALUES (@p0, @p1, @p2, @p3, @p4, 12.5) RETURNING WATCH_SCHEDULE_ID",
                f.DeptId, f.DocId, workDate.Date, cycleId, times.Length));
            for (int i = 0; i < times.Length; i++)
            {
                f.TimeDianIds.Add(Convert.ToInt32(Scalar("INSERT INTO MASSUN.TIME_DIAN (WATCH_SCHEDULE_ID, TIME_DIAN, ORDER_NO) VALUES (@p0, @p1::TIME, @p2) RETURNING AUTO_ID", scheduleId, times[i], i + 1)));
            }
            return scheduleId;
        }

        /// <summary>
        /// A register of patient 李四 (mobile 139, card C001, the given id card) on the fixture's i-th time point
        /// in the given state (0 booked, 1 visited, 2 cancelled); its REGISTER_ID.
        /// </summary>
        public static string Order(Fixture f, int i, string state, string idCard = "")
        {
            return Scalar("INSERT INTO MASSUN.REGISTER (HOSPITAL_ID, DEPT_ID, DOC_ID, TIME_DIAN_ID, REGISTER_TIME2, REGISTER_NAME, REGISTER_MOBILE, REGISTER_CARD_ID, ID_CARD, ORDER_STATE) "
                + "SELECT @p0, W.DEPT_ID, W.USER_SYS_ID, T.AUTO_ID, W.WORK_DATE + T.TIME_DIAN, '李四', '139', 'C001', @p3, @p2 FROM MASSUN.TIME_DIAN T "
                + "JOIN MASSUN.WATCH_SCHEDULE W ON W.WATCH_SCHEDULE_ID = T.WATCH_SCHEDULE_ID WHERE T.AUTO_ID = @p1 RETURNING REGISTER_ID::TEXT", f.HospitalId, f.TimeDianIds[i], state, idCard).ToString();
        }

        /// <summary>
        /// Sets one key of a config document, e.g. SetConfig("ARS_CONFIG", "AppointmentConfig", "InterfaceDeptAlias", "1").
        /// </summary>
        public static void SetConfig(string table, string configName, string key, string value)
        {
            XmlDocument doc = DataBaseInfo.GetConfig("MASSUN.MASSUN." + table, configName);
            if (doc == null)
            {
                doc = new XmlDocument();
                doc.LoadXml("<root/>");
            }
            XmlNode node = doc.SelectSingleNode("/root/" + key) ?? doc.DocumentElement.AppendChild(doc.CreateElement(key));
            node.InnerText = value;
            Exec("INSERT INTO MASSUN." + table + " (CONFIG_NAME, CONFIG_VALUE) VALUES (@p0, @p1) ON CONFLICT (CONFIG_NAME) DO UPDATE SET CONFIG_VALUE = EXCLUDED.CONFIG_VALUE", configName, doc.OuterXml);
        }

        /// <summary>
        /// The inner text of the first node the XPath finds in an XML answer, or null.
        /// </summary>
        public static string Xml(string xml, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlNode node = doc.SelectSingleNode(xpath);
            return node == null ? null : node.InnerText;
        }

        /// <summary>
        /// Starts the stand-in stubs/script on the port unless something answers there; it stops when the tests end.
        /// </summary>
        public static void StartStub(string script, int port)
        {
            if (Answers(port))
            {
                return;
            }
            string root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "BackEnd.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            // sh stops the stand-in when its stdin, held by this process, closes
            stubs.Add(Process.Start(new ProcessStartInfo("sh", "-c \"python3 stubs/" + script + " --port " + port + " & read x; kill $!\"")
            {
                WorkingDirectory = root, UseShellExecute = false, RedirectStandardInput = true
            }));
            for (int i = 0; i < 50 && !Answers(port); i++)
            {
                Thread.Sleep(100);
            }
        }

        private static bool Answers(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
