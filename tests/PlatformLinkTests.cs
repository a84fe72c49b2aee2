/*
 * Drives SelriNexService against the platform stub whose URL is the SelriNexUrl setting, then
 * checks the rows the pulls write into local tables. Each test first calls Platform.Ensure, which
 * starts the stub on the URL's port, ensures cycles and inserts hospital SNH01, departments
 * SND01/SND02 and users SNU01/SNU02. Those inserts use ON CONFLICT DO NOTHING, so reruns against
 * the same database stay harmless. Platform.TimePoint gives a platform doctor a one-point
 * schedule, so a pulled booking has a free slot to land on. The tests work 1, 2, 3 and 4 days
 * ahead, so their schedules and time points do not collide.
 */
using System;
using System.Data;
using HISWebService.SelriNexService;
using Newtonsoft.Json.Linq;
using Xunit;
using ZYUtilTools;

namespace Tests
{
    /// <summary>
    /// The appointment platform stand-in at SelriNexUrl (started when it does not answer, stopped with the tests)
    /// and the local hospital, departments and doctors that its data names.
    /// </summary>
    public static class Platform
    {
        /// <summary>
        /// Read once, when the type is first used. Its port is where Ensure starts the stub.
        /// </summary>
        private static readonly Uri Url = new Uri(Common.Config.ConfigContent.GetConfigValue("SelriNexUrl"));

        /// <summary>
        /// Set only after every insert has succeeded, so a failed setup is retried in full on the
        /// next Ensure call.
        /// </summary>
        private static bool ready;

        public static void Ensure()
        {
            if (ready)
            {
                return;
            }
            TestData.StartStub("platform_stub.py", Url.Port);
            TestData.EnsureCycles();
            TestData.Exec("INSERT INTO MASSUN.HOSPITAL (HOSPITAL_ID, HOSPITAL_MARK, HOSPITAL_NAME) VALUES ('SNH01', 'SNH01', '平台第一医院') ON CONFLICT DO NOTHING");
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME) VALUES ('SND01', 'SNH01', 'SND01', '平台内科'), ('SND02', 'SNH01', 'SND02', '平台外科') ON CONFLICT DO NOTHING");
            TestData.Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME) VALUES ('SNU01', 'SNH01', 'SND01', 'SNU01', '平台张医生'), ('SNU02', 'SNH01', 'SND02', 'SNU02', '平台李医生') ON CONFLICT DO NOTHING");
            ready = true;
        }

        /// <summary>
        /// A new morning schedule of a platform doctor with one time point; its id.
        /// </summary>
        public static int TimePoint(string docId, string deptId, DateTime day, string time)
        {
            // The fixture is built by hand with only doctor and department, so the schedule
            // belongs to a platform doctor. AddSchedule with count 1 leaves exactly one id in
            // TimeDianIds.
            Fixture f = new Fixture { DocId = docId, DeptId = deptId };
            TestData.AddSchedule(f, day, 1, time);
            return f.TimeDianIds[0];
        }
    }

    public class PlatformLinkTests
    {
        /// <summary>
        /// Jgdm is the platform's hospital code, the same HOSP001 that getHosinfo reports as yydm.
        /// Pat and PatPw are a patient login the stub accepts.
        /// </summary>
        private const string Jgdm = "HOSP001", Pat = "13800000001", PatPw = "pat-123456";

        [Fact]
        public void LoginAndHospitalInfoComeFromThePlatform()
        {
            Platform.Ensure();
            SelriNexService service = new SelriNexService();
            // The session token is 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", service.Login());
            JObject hospital = JObject.Parse(service.getHosinfo());
            Assert.Equal("平台第一医院", (string)hospital["name"]);
            Assert.Equal("HOSP001", (string)hospital["yydm"]);
        }

        [Fact]
        public void WrongPasswordGetsNoLicenseAndTheJobIsRefused()
        {
            Platform.Ensure();
            // A refused license surfaces as an exception carrying the platform's message, not as a
            // false return.
            Exception ex = Assert.ThrowsAny<Exception>(() => new SelriNexService().Appointment(Jgdm, "2", Pat, "wrong", "", "PB001", ""));
            Assert.Equal("授权无效", ex.Message);
        }

        [Fact]
        public void OwnBookingIsPulledOntoAFreeTimePointOnce()
        {
            Platform.Ensure();
            DateTime day = TestData.Now.Date.AddDays(1);
            string date = day.ToString("yyyy-MM-dd");
            int point = Platform.TimePoint("SNU01", "SND01", day, "08:10");
            SelriNexService service = new SelriNexService();
            Assert.True(service.Appointment(Jgdm, "2", Pat, PatPw, "", "PB001", ""));
            Assert.True(service.GetAppointment(Jgdm, "2", Pat, PatPw, "", Jgdm, date, date, 0, ""));
            // Rows[0] throws if the pull wrote nothing onto this time point.
            DataRow row = Transfer.Query("SELECT * FROM MASSUN.REGISTER WHERE TIME_DIAN_ID = @p0", point).Tables[0].Rows[0];
            Assert.Equal("110101199001011234", row["ID_CARD"]);
            Assert.Equal("王五", row["REGISTER_NAME"]);
            Assert.Equal("13800000001", row["REGISTER_MOBILE"]);
            Assert.Equal("SNH01|SND01|SNU01|SelriNex|6", string.Join("|", row["HOSPITAL_ID"], row["DEPT_ID"], row["DOC_ID"], row["REGISTER_TIME"], row["APPOINTMENT_SOURCE"]));
            // The register time is the schedule day plus the time point: 08:10 gives day + 8 h 10
            // min.
            Assert.Equal(day.AddHours(8).AddMinutes(10), row["REGISTER_TIME2"]);

            // pulled again with a free time point at hand, the booking is not written a second time
            int second = Platform.TimePoint("SNU01", "SND01", day, "08:20");
            // A free 08:20 point now exists, yet it stays empty, so an already written booking is
            // recognized and not registered again.
            service.GetAppointmentNotOwer(Jgdm, "2", Pat, PatPw, "", Jgdm, date, date, 0, "");
            Assert.Null(TestData.Scalar("SELECT REGISTER_ID FROM MASSUN.REGISTER WHERE TIME_DIAN_ID = @p0", second));
        }

        [Fact]
        public void BookingForAnotherPersonIsPulledByPersonAndAPeriodWithoutTimePointIsSkipped()
        {
            Platform.Ensure();
            DateTime day = TestData.Now.Date.AddDays(2);
            // 09:15 lies inside PB003's 09:00–09:30 period, which is the slot the pull may use.
            int point = Platform.TimePoint("SNU02", "SND02", day, "09:15");
            // A unique name and id card make the REGISTER and APPOINT_PAT_INFO rows countable for
            // this test alone.
            string name = TestData.Unique("赵"), idCard = TestData.Unique("ID");
            SelriNexService service = new SelriNexService();
            // PB002 (15:00-15:30 tomorrow) has no local time point; PB003 (09:00-09:30 in two days) has one
            Assert.True(service.AppointmentNotOwer(Jgdm, "1", "his", "his-platform", "", "PB002", name, "2", "1990-01-01", "3", "K1", "1", idCard, "010-1", "139", ""));
            Assert.True(service.AppointmentNotOwer(Jgdm, "1", "his", "his-platform", "", "PB003", name, "2", "1990-01-01", "3", "K1", "1", idCard, "010-1", "139", ""));
            // Pulls this person's bookings by name and id card, not by hospital period.
            Assert.True(service.GetAppointmentOwer(Jgdm, "1", "his", "his-platform", "", Jgdm, name, idCard, "", "", "", ""));
            DataTable rows = Transfer.Query("SELECT * FROM MASSUN.REGISTER WHERE ID_CARD = @p0", idCard).Tables[0];
            // Exactly one row: PB002 was skipped for lack of a time point, and PB003 was written.
            Assert.Single(rows.Rows);
            Assert.Equal(point, rows.Rows[0]["TIME_DIAN_ID"]);
            Assert.Equal(name + "|2|139|010-1|SNU02", string.Join("|", rows.Rows[0]["REGISTER_NAME"], rows.Rows[0]["REGISTER_SEX"], rows.Rows[0]["REGISTER_MOBILE"], rows.Rows[0]["REGISTER_HOME_PHONE"], rows.Rows[0]["DOC_ID"]));
            // Two bookings for one certificate number still leave a single patient-info row.
            Assert.Equal(1L, TestData.Scalar("SELECT COUNT(*) FROM MASSUN.APPOINT_PAT_INFO WHERE CERTIFICATE_NO = @p0", idCard));
        }

        [Fact]
        public void HospitalPullWritesTheBookingsOfItsStatusOrSaysThereAreNone()
        {
            Platform.Ensure();
            DateTime day = TestData.Now.Date.AddDays(4);
            string date = day.ToString("yyyy-MM-dd"), idCard = TestData.Unique("ID"), idCard2 = TestData.Unique("ID");
            // Two points in the same period, 08:40 and 08:50, for the two PB006 bookings below.
            int point = Platform.TimePoint("SNU01", "SND01", day, "08:40"), point2 = Platform.TimePoint("SNU01", "SND01", day, "08:50");
            SelriNexService service = new SelriNexService();
            Assert.True(service.AppointmentNotOwer(Jgdm, "2", Pat, PatPw, "", "PB006", "钱七", "1", "", "", "", "1", idCard, "", "137", ""));
            Assert.True(service.AppointmentNotOwer(Jgdm, "2", Pat, PatPw, "", "PB006", "孙八", "1", "", "", "", "1", idCard2, "", "136", ""));
            // Status "2" finds nothing and returns this message, and no row is written, as the
            // next assertion checks.
            Assert.Equal("未获取到预约记录！", service.getBespOrderHis(date, date, "2", ""));
            Assert.Null(TestData.Scalar("SELECT REGISTER_ID FROM MASSUN.REGISTER WHERE TIME_DIAN_ID = @p0", point));
            // one pull commits both bookings of the period at once: each gets its own time point
            Assert.Equal("", service.getBespOrderHis(date, date, "0", ""));
            Assert.Equal(idCard, TestData.Scalar("SELECT ID_CARD FROM MASSUN.REGISTER WHERE TIME_DIAN_ID = @p0", point));
            Assert.Equal(idCard2, TestData.Scalar("SELECT ID_CARD FROM MASSUN.REGISTER WHERE TIME_DIAN_ID = @p0", point2));
            // the period pulled again after one more booking: the new one gets the new time point
            int point3 = Platform.TimePoint("SNU01", "SND01", day, "08:55");
            string idCard3 = TestData.Unique("ID");
            Assert.True(service.AppointmentNotOwer(Jgdm, "2", Pat, PatPw, "", "PB006", "周九", "1", "", "", "", "1", idCard3, "", "135", ""));
            // 08:40 and 08:50 are already taken, so only the new 08:55 point is free for the third
            // booking.
            Assert.Equal("", service.getBespOrderHis(date, date, "0", ""));
            Assert.Equal(idCard3, TestData.Scalar("SELECT ID_CARD FROM MASSUN.REGISTER WHERE TIME_DIAN_ID = @p0", point3));
        }

        [Fact]
        public void SchedulingTakesPlatformDoctorsIntoTheCycleOfTheirTimeOnce()
        {
            Platform.Ensure();
            string date = TestData.Now.Date.AddDays(3).ToString("yyyy-MM-dd");
            SelriNexService service = new SelriNexService();
            service.AddScheduling(Jgdm, "1", "his", "his-platform", "", Jgdm, "", "", "1", date + ",10:00:00");
            // The same request is repeated so that the single-row assertion below proves a second
            // call adds nothing.
            service.AddScheduling(Jgdm, "1", "his", "his-platform", "", Jgdm, "", "", "1", date + ",10:00:00");
            // the platform has 李医生 at 13:00 too, which no local cycle contains
            service.AddScheduling(Jgdm, "1", "his", "his-platform", "", Jgdm, "", "", "1", date + ",13:00:00");
            // Joins schedules to their time points for SNU02 on that date. TIME_DIAN is cast to
            // text so it compares as "10:00:00".
            DataTable rows = Transfer.Query("SELECT W.CYCLE_ID, W.DEPT_ID, W.APPOINTMENT_LIMITS, T.TIME_DIAN::TEXT AS TIME_DIAN FROM MASSUN.WATCH_SCHEDULE W "
                + "JOIN MASSUN.TIME_DIAN T ON T.WATCH_SCHEDULE_ID = W.WATCH_SCHEDULE_ID WHERE W.USER_SYS_ID = 'SNU02' AND W.WORK_DATE = @p0::DATE", date).Tables[0];
            // One row only: the repeated 10:00 call and the 13:00 request, which no local cycle
            // contains, added no schedule.
            Assert.Single(rows.Rows);
            Assert.Equal("1|SND02|1|10:00:00", string.Join("|", rows.Rows[0]["CYCLE_ID"], rows.Rows[0]["DEPT_ID"], rows.Rows[0]["APPOINTMENT_LIMITS"], rows.Rows[0]["TIME_DIAN"]));
        }
    }
}
