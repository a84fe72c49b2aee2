/*
 * Tests the booking service end to end by feeding XML request bodies through Handler1 inside an
 * in-memory ASP.NET request and reading back the XML it writes. Each test first builds fresh
 * hospital, department, doctor, schedule and time-point rows through TestData and places orders on
 * chosen time points. It then calls one funcode and checks the reply's code, message and listed
 * values, and sometimes the rows left in MASSUN tables. The static constructor has to run before
 * any handler call so that the connection string still comes from the test's own configuration.
 */
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Xml;
using ARSWebService.ServiceForWisdomHealth;
using Xunit;

namespace Tests
{
    public class WisdomHealthTests
    {
        /// <summary>
        /// Mono's HttpRuntime, on first use, points ConfigurationManager at web.config files;
        /// put the test's App.config back so the connection string is found here and in later tests.
        /// </summary>
        static WisdomHealthTests()
        {
            // The current config system is captured before HttpRuntime's static constructor runs
            // and restored after it. Restoring it any earlier would let that constructor overwrite
            // it again, and the constructor runs only once per process, so later tests keep the
            // restored value.
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            object appConfig = system.GetValue(null);
            RuntimeHelpers.RunClassConstructor(typeof(HttpRuntime).TypeHandle);
            system.SetValue(null, appConfig);
        }

        /// <summary>
        /// A request whose body is the given text; the response body goes to Output.
        /// </summary>
        private class Post : SimpleWorkerRequest
        {
            private readonly byte[] body;
            public readonly StringWriter Output = new StringWriter();

            /// <summary>
            /// Only the output writer is passed to the base class as TextWriter.Null; the response
            /// bytes are captured by the SendResponseFromMemory override instead.
            /// </summary>
            public Post(string text) : base("/", Path.GetTempPath(), "Handler1.ashx", "", TextWriter.Null)
            {
                body = Encoding.UTF8.GetBytes(text);
            }

            public override string GetKnownRequestHeader(int index)
            {
                // Content-Length is the UTF-8 byte count, not the character count: "王五" is 2
                // characters but 6 bytes. Without this header the request would not read the
                // preloaded body. All other headers are left to the base class.
                return index == HeaderContentLength ? body.Length.ToString() : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Output.Write(Encoding.UTF8.GetString(data, 0, length));
            }
        }

        /// <summary>
        /// Handler1 runs synchronously on a context built from Post. It needs a UTF-8 XML body and
        /// returns the text the response sent.
        /// </summary>
        private static string Call(string body)
        {
            Post post = new Post(body);
            HttpContext context = new HttpContext(post);
            new Handler1().ProcessRequest(context);
            // Without this flush the buffered response never reaches SendResponseFromMemory, and
            // Output would still be empty.
            context.Response.Flush();
            return post.Output.ToString();
        }

        /// <summary>
        /// A request of the funcode with the given field names and values.
        /// </summary>
        private static string Req(string funcode, params object[] fields)
        {
            // Fields alternate name and value, and values are inserted as written. For example
            // Req("100101", "hospitalid", 5) gives
            // "<interface><funcode>100101</funcode><hospitalid>5</hospitalid></interface>". An odd
            // field count throws IndexOutOfRangeException when it reads fields[i + 1].
            StringBuilder xml = new StringBuilder("<interface><funcode>" + funcode + "</funcode>");
            for (int i = 0; i < fields.Length; i += 2)
            {
                xml.Append("<" + fields[i] + ">" + fields[i + 1] + "</" + fields[i] + ">");
            }
            return xml.Append("</interface>").ToString();
        }

        private static string Book(Fixture f, int i, string idCard)
        {
            // Books time point i of the fixture's schedule. Only the id card varies, so tests can
            // tell two bookings of the same point apart.
            return Call(Req("100105", "docid", f.DocId, "timedianid", f.TimeDianIds[i], "workdate", f.WorkDate.ToString("yyyy-MM-dd"), "patname", "王五", "idcard", idCard, "phone", "138"));
        }
        private static string[] All(string xml, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // Returns the text of every match in document order, or an empty array when nothing
            // matches; malformed XML throws from LoadXml.
            return doc.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.InnerText).ToArray();
        }

        [Fact]
        public void DepartmentsWithSchedulesCountTheFreeNumbersInHandlerAndPage()
        {
            Fixture f = TestData.NewFixture();
            // The point ordered with state "2" still counts as free, so two of the three points
            // are expected.
            TestData.Order(f, 0, "0", "X");
            TestData.Order(f, 1, "2", "X");
            string req = Req("100101", "hospitalid", f.HospitalId);
            string xml = Call(req);
            Assert.Equal("0", TestData.Xml(xml, "/interface/code"));
            Assert.Equal(new[] { f.DeptId }, All(xml, "//dept/deptid"));
            Assert.Equal(f.WorkDate.ToString("yyyy-MM-dd"), TestData.Xml(xml, "//dept/workdate"));
            Assert.Equal("08:00:00", TestData.Xml(xml, "//dept/begintime"));
            Assert.Equal("2", TestData.Xml(xml, "//dept/count"));
            // The handler's reply must match what getInfo returns for the same request string.
            Assert.Equal(xml, ServiceForWisdomHealth.getInfo(req));
        }

        [Fact]
        public void DoctorsAreThoseOfTheDepartmentOnePerSchedule()
        {
            Fixture f = TestData.NewFixture();
            int second = TestData.AddSchedule(f, f.WorkDate.AddDays(1), 2, "14:00");
            // A doctor in another department of the same hospital gets a schedule on the same
            // date, and it must not appear in the list below.
            Fixture other = new Fixture { DeptId = TestData.Unique("D"), DocId = TestData.Unique("U") };
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME) VALUES (@p0, @p1, @p0, '外科')", other.DeptId, f.HospitalId);
            TestData.Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME) VALUES (@p0, @p1, @p2, @p0, '李医生')", other.DocId, f.HospitalId, other.DeptId);
            TestData.AddSchedule(other, f.WorkDate, 1, "08:00");
            TestData.Order(f, 2, "0", "X");
            string xml = Call(Req("100102", "hospitalid", f.HospitalId, "deptid", f.DeptId));
            Assert.Equal("0", TestData.Xml(xml, "/interface/code"));
            Assert.Equal(new[] { f.DocId, f.DocId }, All(xml, "//doc/docid"));
            Assert.Equal(new[] { f.ScheduleId.ToString(), second.ToString() }, All(xml, "//doc/scheduleid"));
            // The counts come back in schedule order, first the fixture's schedule and then the
            // one added for the next day.
            Assert.Equal(new[] { "2", "1" }, All(xml, "//doc/count"));
            Assert.Equal("主任医师", TestData.Xml(xml, "//doc/title"));
        }

        [Fact]
        public void DoctorTimePointsShowWhichAreTaken()
        {
            Fixture f = TestData.NewFixture();
            TestData.Order(f, 1, "0", "X");
            TestData.Order(f, 2, "2", "X");
            string xml = Call(Req("100103", "hospitalid", f.HospitalId, "deptid", f.DeptId, "docid", f.DocId, "workdate", f.WorkDate.ToString("yyyy-MM-dd")));
            Assert.Equal(new[] { "08:00:00", "08:30:00", "09:00:00" }, All(xml, "//timedian/time"));
            Assert.Equal(new[] { "0", "1", "0" }, All(xml, "//timedian/state"));
            // A taken point is listed with an empty id. The point whose order has state "2" keeps
            // its id and state "0".
            Assert.Equal(new[] { f.TimeDianIds[0].ToString(), "", f.TimeDianIds[2].ToString() }, All(xml, "//timedian/timedianid"));
            Assert.Equal(f.ScheduleId.ToString(), TestData.Xml(xml, "//timedian/scheduleid"));
        }

        [Fact]
        public void UsableTimePointsAreTheFreeOnesOfTheSchedule()
        {
            Fixture f = TestData.NewFixture();
            TestData.Order(f, 0, "0", "X");
            string xml = Call(Req("100104", "scheduleid", f.ScheduleId));
            Assert.Equal(new[] { f.TimeDianIds[1].ToString(), f.TimeDianIds[2].ToString() }, All(xml, "//timedian/timedianid"));
            Assert.Equal(new[] { "08:30:00", "09:00:00" }, All(xml, "//timedian/time"));
            // Schedule id 0 matches no schedule, so the reply is code 1 rather than an empty list.
            xml = Call(Req("100104", "scheduleid", "0"));
            Assert.Equal("1", TestData.Xml(xml, "/interface/code"));
            Assert.Equal("未获取到相应排班", TestData.Xml(xml, "/interface/message"));
        }

        [Fact]
        public void BookingTakesAFreeTimePointOnlyOnce()
        {
            Fixture f = TestData.NewFixture();
            string xml = Book(f, 0, "ID1");
            Assert.Equal("0", TestData.Xml(xml, "/interface/code"));
            string id = TestData.Xml(xml, "//registerid");
            // The new row is checked through the returned id together with the booked time point
            // and order state "0". The date and time must equal the schedule's date plus the
            // point's 08:00.
            Assert.Equal("王五|ID1|138|" + f.DocId + "|" + f.WorkDate.ToString("yyyy-MM-dd") + " 08:00", TestData.Scalar("SELECT REGISTER_NAME || '|' || ID_CARD || '|' || REGISTER_MOBILE || '|' || DOC_ID || '|' || TO_CHAR(REGISTER_TIME2, 'YYYY-MM-DD HH24:MI') "
                + "FROM MASSUN.REGISTER WHERE REGISTER_ID = @p0::INT AND TIME_DIAN_ID = @p1 AND ORDER_STATE = '0'", id, f.TimeDianIds[0]));
            // A second booking of the same point with a different id card is refused.
            xml = Book(f, 0, "ID2");
            Assert.Equal("1", TestData.Xml(xml, "/interface/code"));
            Assert.Equal("该时间点已被预约！", TestData.Xml(xml, "/interface/message"));
        }

        [Fact]
        public void CancelFreesTheTimePointOnce()
        {
            Fixture f = TestData.NewFixture();
            string req = Req("100107", "registerid", TestData.Xml(Book(f, 0, "ID1"), "//registerid"));
            Assert.Equal("0", TestData.Xml(Call(req), "/interface/code"));
            // Once cancelled, the point can be booked again under another id card. Repeating the
            // same cancel request is then refused.
            Assert.Equal("0", TestData.Xml(Book(f, 0, "ID2"), "/interface/code"));
            string xml = Call(req);
            Assert.Equal("1", TestData.Xml(xml, "/interface/code"));
            Assert.Equal("该预约记录已经作废！", TestData.Xml(xml, "/interface/message"));
        }

        [Fact]
        public void QueuePlaceCountsTheWaitingRegistersBeforeOnTheSameSchedule()
        {
            Fixture f = TestData.NewFixture();
            string idCard = TestData.Unique("ID");
            TestData.AddSchedule(f, f.WorkDate.AddDays(1), 1, "08:00", "08:30");
            TestData.Order(f, 0, "0", "X");
            TestData.Order(f, 1, "1", "X");
            // Index 3 is ordered under the same id card with state "2", and it is not among the
            // registers listed below.
            TestData.Order(f, 3, "2", idCard);
            TestData.Order(f, 4, "0", idCard);
            string id = TestData.Xml(Book(f, 2, idCard), "//registerid");
            string xml = Call(Req("100109", "hospitalid", f.HospitalId, "idcard", idCard));
            Assert.Equal("0", TestData.Xml(xml, "/interface/code"));
            Assert.Equal(id, TestData.Xml(xml, "//register/registerid"));
            // The fixture-date register is listed first, with place 2; the next-day register
            // follows with place 1.
            Assert.Equal(new[] { "2", "1" }, All(xml, "//register/queue"));
            Assert.Equal(new[] { f.WorkDate.ToString("yyyy-MM-dd") + " 09:00:00", f.WorkDate.AddDays(1).ToString("yyyy-MM-dd") + " 08:30:00" }, All(xml, "//register/registertime"));
        }

        [Fact]
        public void BadRequestsAnswerCodeOneAndAreLogged()
        {
            string funcode = TestData.Unique("F");
            string xml = Call(Req(funcode));
            Assert.Equal("1", TestData.Xml(xml, "/interface/code"));
            Assert.Equal("本服务不包含此接口方法", TestData.Xml(xml, "/interface/message"));
            // An unknown funcode is logged with the class name, a message built from the funcode,
            // and the exact request and response texts.
            Assert.Equal("ServiceForWisdomHealthBL|" + funcode + "执行异常|" + Req(funcode) + "|" + xml, TestData.Scalar("SELECT CLASS_NAME || '|' || MESSAGE || '|' || REQUEST || '|' || RESPONSE FROM MASSUN.ERROR_LOG WHERE FUN_NAME = @p0", funcode));

            string broken = "<interface><funcode>" + funcode;
            // An unclosed body cannot be parsed, so its log row carries an empty FUN_NAME.
            xml = Call(broken);
            Assert.StartsWith("输入参数错误！", TestData.Xml(xml, "/interface/message"));
            Assert.Equal(xml, TestData.Scalar("SELECT RESPONSE FROM MASSUN.ERROR_LOG WHERE REQUEST = @p0 AND FUN_NAME = ''", broken));

            // Funcode 100105 given only docid fails, and its log row is keyed by that funcode.
            string missing = Req("100105", "docid", funcode);
            xml = Call(missing);
            Assert.Equal("1", TestData.Xml(xml, "/interface/code"));
            Assert.Equal(xml, TestData.Scalar("SELECT RESPONSE FROM MASSUN.ERROR_LOG WHERE REQUEST = @p0 AND FUN_NAME = '100105'", missing));

            // An empty body gets its own message instead of a parse error.
            Assert.Equal("无传入参数", TestData.Xml(Call(""), "/interface/message"));
        }
    }
}
