/*
 * Integration tests that call the two Request/Response services (convenience and
 * InterconnectionForArs) and the ArsServices2 service with hand-built XML requests, and check
 * fields of the XML answers by XPath. Each test first builds its own hospital through
 * TestData.NewFixture, then adds departments, doctors, schedules, registers or source limits with
 * SQL before calling. Many tests send the same request to both Request/Response services and
 * expect the same answer. Tests that change config documents save the old values first and restore
 * them in finally, because those settings are read by every later call.
 */
using System;
using System.Xml;
using ARSWebService;
using ARSWebService.ArsService_dortavik;
using Xunit;

namespace Tests
{
    public class QueryTests
    {
        /// <summary>
        /// Wraps a request body in the Request root with the fixture's HospitalMark first; body is
        /// concatenated as raw XML, so callers must pass well-formed, already-escaped fragments.
        /// </summary>
        private static string Req(Fixture f, string body)
        {
            return "<Request><HospitalMark>" + f.HospitalMark + "</HospitalMark>" + body + "</Request>";
        }

        /// <summary>
        /// Formats the fixture's work date as yyyy-MM-dd, the form the ServiceDate, StartDate and
        /// EndDate request fields and the ServiceDate answer field use here.
        /// </summary>
        private static string Day(Fixture f)
        {
            return f.WorkDate.ToString("yyyy-MM-dd");
        }
        /// <summary>
        /// Counts the nodes an XPath selects in an answer, e.g. how many Dept or Record elements
        /// came back; malformed XML throws from LoadXml.
        /// </summary>
        private static int Count(string xml, string xpath)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.SelectNodes(xpath).Count;
        }

        [Fact]
        public void DeptInfosListValidDepartmentsOfTheHospitalByName()
        {
            Fixture f = TestData.NewFixture();
            // A child department of the fixture's department; its code is the fixture's code plus
            // "A", so it sorts after it, which the Department[1] and Department[2] checks rely on.
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME, PARENT_DEPT_ID) VALUES (@p0, @p1, @p2, '心内科', @p3)", TestData.Unique("D"), f.HospitalId, f.DeptCode + "A", f.DeptId);
            // An invalid department; the CycleNum of 2 below shows it is left out of the list.
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME, FLAG_INVALID) VALUES (@p0, @p1, @p2, '心外科', TRUE)", TestData.Unique("D"), f.HospitalId, f.DeptCode + "B");

            string all = new convenience().queryDeptInfos(Req(f, ""));
            Assert.Equal("0000", TestData.Xml(all, "/Response/ResultCode"));
            Assert.Equal("2", TestData.Xml(all, "/Response/CycleNum"));
            Assert.Equal(f.DeptCode, TestData.Xml(all, "//Department[1]/DepartmentCode"));
            // The fixture's own department has no parent, so its ParentName is empty, while the
            // child's ParentName is the fixture's DeptName.
            Assert.Equal("", TestData.Xml(all, "//Department[1]/ParentName"));
            Assert.Equal(f.DeptName, TestData.Xml(all, "//Department[2]/ParentName"));

            // Only 心内科 contains "心" among the valid departments (the fixture's name starts with 内科
            // and 心外科 is invalid), so exactly one is expected.
            string named = new InterconnectionForArs().queryDeptInfos(Req(f, "<DeptName>心</DeptName>"));
            Assert.Equal("1", TestData.Xml(named, "/Response/CycleNum"));
            Assert.Equal("心内科", TestData.Xml(named, "//Department/DepartmentName"));
            Assert.Equal(f.DeptId, TestData.Xml(named, "//Department/ParentDeptId"));

            // An unknown HospitalMark is not an error: the answer keeps ResultCode 0000 with zero
            // rows.
            string unknown = new InterconnectionForArs().queryDeptInfos("<Request><HospitalMark>no-such-mark</HospitalMark></Request>");
            Assert.Equal("0000", TestData.Xml(unknown, "/Response/ResultCode"));
            Assert.Equal("0", TestData.Xml(unknown, "/Response/CycleNum"));
        }

        [Fact]
        public void SchedulesCountLeftNumbersPerSession()
        {
            Fixture f = TestData.NewFixture();
            // Adds an afternoon schedule (cycle 2) with two time points; their ids become
            // TimeDianIds[3] and [4].
            int pm = TestData.AddSchedule(f, f.WorkDate, 2, "14:00", "14:30");
            // Point 0 (08:00) is booked and point 1 (08:30) cancelled, so of the morning's 3
            // points, 2 are left: a cancelled register does not use up a number.
            TestData.Order(f, 0, "0");
            TestData.Order(f, 1, "2");
            string body = "<StartDate>" + Day(f) + "</StartDate><EndDate>" + Day(f) + "</EndDate><DepartmentCode>" + f.DeptCode + "</DepartmentCode><DoctorCode></DoctorCode>";

            string am = new convenience().querySchedules(Req(f, body + "<SessionCode>AM</SessionCode>"));
            Assert.Equal("0000", TestData.Xml(am, "/Response/ResultCode"));
            Assert.Equal("1", TestData.Xml(am, "/Response/CycleNum"));
            Assert.Equal(f.ScheduleId.ToString(), TestData.Xml(am, "//Schedule/ScheduleId"));
            Assert.Equal(Day(f), TestData.Xml(am, "//Schedule/ServiceDate"));
            Assert.Equal("上午", TestData.Xml(am, "//Schedule/SessionCodeName"));
            Assert.Equal(f.DocName, TestData.Xml(am, "//Schedule/DoctorName"));
            Assert.Equal("3", TestData.Xml(am, "//Schedule/AllNum"));
            Assert.Equal("2", TestData.Xml(am, "//Schedule/AvailableNum"));
            // The schedule's PRICE_SECOND of 12.5 comes back with two decimals.
            Assert.Equal("12.50", TestData.Xml(am, "//Schedule/Fee"));
            Assert.Equal("08:00:00", TestData.Xml(am, "//Schedule/CycleStartTime"));

            string afternoon = new InterconnectionForArs().querySchedules(Req(f, body + "<SessionCode>PM</SessionCode>"));
            Assert.Equal("1", TestData.Xml(afternoon, "/Response/CycleNum"));
            Assert.Equal(pm.ToString(), TestData.Xml(afternoon, "//Schedule/ScheduleId"));
            Assert.Equal("PM", TestData.Xml(afternoon, "//Schedule/SessionCode"));
            Assert.Equal("2", TestData.Xml(afternoon, "//Schedule/AvailableNum"));

            // Only StartDate moves to the next day while EndDate stays on the work date, so the
            // range is empty and the answer has zero schedules with ResultCode 0000.
            string later = new InterconnectionForArs().querySchedules(Req(f, body.Replace("<StartDate>" + Day(f), "<StartDate>" + f.WorkDate.AddDays(1).ToString("yyyy-MM-dd")) + "<SessionCode></SessionCode>"));
            Assert.Equal("0000", TestData.Xml(later, "/Response/ResultCode"));
            Assert.Equal("0", TestData.Xml(later, "/Response/CycleNum"));
        }

        [Fact]
        public void AppointTimesOfferFreePointsOfTheSessionOrCycle()
        {
            Fixture f = TestData.NewFixture();
            // Afternoon points at 14:00 and 14:30 become TimeDianIds[3] and [4].
            TestData.AddSchedule(f, f.WorkDate, 2, "14:00", "14:30");
            // Booking point 1 (08:30) leaves the morning's 08:00 and 09:00 free, hence CycleNum 2
            // with 09:00 as the second TimeInfo.
            TestData.Order(f, 1, "0");
            string body = "<ServiceDate>" + Day(f) + "</ServiceDate><DepartmentCode>" + f.DeptCode + "</DepartmentCode><DoctorCode>" + f.DocCode + "</DoctorCode>";

            string am = new convenience().queryAppointTimes(Req(f, body + "<SessionCode>AM</SessionCode>"));
            Assert.Equal("0000", TestData.Xml(am, "/Response/ResultCode"));
            Assert.Equal("2", TestData.Xml(am, "/Response/CycleNum"));
            // ReservedNum is expected to be 5 here, the same as the doctor's 3 morning plus 2
            // afternoon time points on that day.
            Assert.Equal("5", TestData.Xml(am, "/Response/ReservedNum"));
            // SourceID joins doctor code, service date and time point id with underscores, e.g.
            // UC…_2024-…_<id of the 08:00 point>.
            Assert.Equal(f.DocCode + "_" + Day(f) + "_" + f.TimeDianIds[0], TestData.Xml(am, "//TimeInfo[1]/SourceID"));
            Assert.Equal("08:00:00", TestData.Xml(am, "//TimeInfo[1]/StartTime"));
            Assert.Equal("09:00:00", TestData.Xml(am, "//TimeInfo[2]/StartTime"));

            string pm = new InterconnectionForArs().queryAppointTimes(Req(f, body + "<SessionCode>PM</SessionCode>"));
            Assert.Equal("2", TestData.Xml(pm, "/Response/CycleNum"));
            Assert.Equal("14:00:00", TestData.Xml(pm, "//TimeInfo[1]/StartTime"));

            // A CycleId of 2 alongside SessionCode AM yields the afternoon points (the second one
            // starts 14:30), so the cycle takes precedence over the session in these answers.
            string cycle = new InterconnectionForArs().queryAppointTimes(Req(f, body + "<SessionCode>AM</SessionCode><CycleId>2</CycleId>"));
            Assert.Equal("2", TestData.Xml(cycle, "/Response/CycleNum"));
            Assert.Equal("14:30:00", TestData.Xml(cycle, "//TimeInfo[2]/StartTime"));

            // 限号来源：来源 4 只可约 09:00，其他来源不受限
            TestData.Exec("INSERT INTO MASSUN.SOURCE_LIMIT (WATCH_SCHEDULE_ID, SOURCE, TIME_DIAN_ID_STR) VALUES (@p0, '4', @p1)", f.ScheduleId, f.TimeDianIds[2] + ",0");
            // With the SOURCE_LIMIT row, source 4 is offered only the point listed in
            // TIME_DIAN_ID_STR (09:00); source 3 has no row and still gets both free points.
            string web = new convenience().queryAppointTimes(Req(f, body + "<SessionCode>AM</SessionCode><Source>4</Source>"));
            Assert.Equal("1", TestData.Xml(web, "/Response/CycleNum"));
            Assert.Equal("09:00:00", TestData.Xml(web, "//TimeInfo/StartTime"));
            Assert.Equal("2", TestData.Xml(new convenience().queryAppointTimes(Req(f, body + "<SessionCode>AM</SessionCode><Source>3</Source>")), "/Response/CycleNum"));

            // Replacing the date moves ServiceDate to a day with no schedule; both services must
            // answer success with zero points.
            string nextDay = Req(f, body.Replace(Day(f), f.WorkDate.AddDays(1).ToString("yyyy-MM-dd")) + "<SessionCode>AM</SessionCode>");
            foreach (string none in new[] { new convenience().queryAppointTimes(nextDay), new InterconnectionForArs().queryAppointTimes(nextDay) })
            {
                Assert.Equal("0000", TestData.Xml(none, "/Response/ResultCode"));
                Assert.Equal("0", TestData.Xml(none, "/Response/CycleNum"));
            }
        }

        [Fact]
        public void SameDayPointsAlreadyPastAreNotOffered()
        {
            // Saves the current settings so finally can put them back whatever the assertions do.
            string today = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "IsCanAppointToday");
            string hours = ZYARSBLL.ConfigARS.GetConfigValueForValue("AppointmentTimeLimit", "AppointTodayHourLimit");
            string byType = Common.ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "SetAppointmentLimitsByType");
            try
            {
                // Allows same-day booking with an hour limit of 0, so the only points held back
                // today are those already past.
                TestData.SetConfig("ARS_CONFIG", "AppointmentTimeLimit", "IsCanAppointToday", "1");
                TestData.SetConfig("ARS_CONFIG", "AppointmentTimeLimit", "AppointTodayHourLimit", "0");
                TestData.SetConfig("MZSK_CONFIG", "WatchSchedultConfig", "SetAppointmentLimitsByType", "2");
                // A schedule today (daysAhead 0) in cycle 1 with points at 00:00 and 23:59:59; the
                // 00:00 point has passed whenever the test runs after midnight, leaving only the
                // 23:59:59 one.
                Fixture f = TestData.NewFixture(0, 1, "00:00", "23:59:59");
                string request = Req(f, "<ServiceDate>" + Day(f) + "</ServiceDate><DepartmentCode>" + f.DeptCode + "</DepartmentCode><SessionCode>AM</SessionCode><DoctorCode>" + f.DocCode + "</DoctorCode>");
                foreach (string answer in new[] { new convenience().queryAppointTimes(request), new InterconnectionForArs().queryAppointTimes(request) })
                {
                    Assert.Equal("1", TestData.Xml(answer, "/Response/CycleNum"));
                    Assert.Equal("2", TestData.Xml(answer, "/Response/ReservedNum"));
                    Assert.Equal("23:59:59", TestData.Xml(answer, "//TimeInfo/StartTime"));
                    // TriageShowNo is the point's ORDER_NO, which AddSchedule sets to its index
                    // plus one, so the second point shows 2.
                    Assert.Equal("2", TestData.Xml(answer, "//TimeInfo/TriageShowNo"));
                }
            }
            finally
            {
                TestData.SetConfig("ARS_CONFIG", "AppointmentTimeLimit", "IsCanAppointToday", today);
                TestData.SetConfig("ARS_CONFIG", "AppointmentTimeLimit", "AppointTodayHourLimit", hours);
                TestData.SetConfig("MZSK_CONFIG", "WatchSchedultConfig", "SetAppointmentLimitsByType", byType);
            }
        }

        [Fact]
        public void DoctorsListValidDoctorsOfValidDepartmentsByDepartmentAndCode()
        {
            Fixture f = TestData.NewFixture();
            // A second valid department and an invalid one; the doctor 钱医生 placed in the invalid
            // department must not be listed.
            string dept2 = TestData.Unique("D"), invalidDept = TestData.Unique("D");
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME) VALUES (@p0, @p1, @p2, '外科')", dept2, f.HospitalId, f.DeptCode + "A");
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME, FLAG_INVALID) VALUES (@p0, @p1, @p2, '心外科', TRUE)", invalidDept, f.HospitalId, f.DeptCode + "B");
            TestData.Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME) VALUES (@p0, @p1, @p2, @p3, '钱医生')", TestData.Unique("U"), f.HospitalId, invalidDept, TestData.Unique("UC"));
            TestData.Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME, SEX_ID) VALUES (@p0, @p1, @p2, @p3, '王医生', '1')", TestData.Unique("U"), f.HospitalId, dept2, TestData.Unique("UC"));
            // The flagged-invalid doctor 赵医生 is in the fixture's valid department and must not be
            // listed either.
            TestData.Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME, FLAG_INVALID) VALUES (@p0, @p1, @p2, @p3, '赵医生', TRUE)", TestData.Unique("U"), f.HospitalId, f.DeptId, TestData.Unique("UC"));

            // Empty department and doctor codes list every valid doctor of the hospital: the
            // fixture's doctor and 王医生, hence CycleNum 2.
            string all = new convenience().queryDoctors(Req(f, "<DepartmentCode></DepartmentCode><DoctorCode></DoctorCode>"));
            Assert.Equal("0000", TestData.Xml(all, "/Response/ResultCode"));
            Assert.Equal("2", TestData.Xml(all, "/Response/CycleNum"));
            Assert.Equal("外科", TestData.Xml(all, "//Doctor[2]/DepartmentName"));
            // DoctorGender echoes the SEX_ID of '1' given to 王医生.
            Assert.Equal("1", TestData.Xml(all, "//Doctor[2]/DoctorGender"));

            string one = new InterconnectionForArs().queryDoctors(Req(f, "<DepartmentCode>" + f.DeptCode + "</DepartmentCode><DoctorCode>" + f.DocCode + "</DoctorCode>"));
            Assert.Equal("1", TestData.Xml(one, "/Response/CycleNum"));
            Assert.Equal(f.DocName, TestData.Xml(one, "//Doctor/DoctorName"));
            // DoctorTitle comes from POST_TITLE_NAME, which NewFixture sets to 主任医师.
            Assert.Equal("主任医师", TestData.Xml(one, "//Doctor/DoctorTitle"));
        }

        [Fact]
        public void StopSchedulesAreNotSupported()
        {
            // Needs no fixture: both services answer with success, a fixed message and zero rows.
            string request = "<Request><HospitalMark>m</HospitalMark><StartDate/><EndDate/><SessionCode/><DepartmentCode/><DoctorCode/></Request>";
            foreach (string answer in new[] { new convenience().queryStopSchedules(request), new InterconnectionForArs().queryStopSchedules(request) })
            {
                Assert.Equal("0000", TestData.Xml(answer, "/Response/ResultCode"));
                Assert.Equal("无停诊功能", TestData.Xml(answer, "/Response/ResultMsg"));
                Assert.Equal("0", TestData.Xml(answer, "/Response/CycleNum"));
            }
        }

        /// <summary>
        /// Builds an ArsServices2 request with empty DeptName, DoctorCode and DoctorName elements;
        /// tests fill them by replacing the exact empty-element text, so the spelling here must
        /// match those Replace calls.
        /// </summary>
        private static string As2Req(string hosId, string type, string deptCode)
        {
            return "<Req><TransactionCode>1001</TransactionCode><Service><HosID>" + hosId + "</HosID><Type>" + type + "</Type><DeptName></DeptName><DeptCode>" + deptCode
                + "</DeptCode><DoctorCode></DoctorCode><DoctorName></DoctorName></Service></Req>";
        }

        [Fact]
        public void QueryDeptAndDoctorCountFreeNumbersPerCycle()
        {
            Fixture f = TestData.NewFixture();
            // The 08:00 point is booked and 08:30 cancelled, so the free count per cycle is 3 - 1
            // = 2.
            TestData.Order(f, 0, "0");
            TestData.Order(f, 1, "2");

            string dept = new ArsServices2().QueryDept(As2Req(f.HospitalId, "3", ""));
            Assert.Equal("10000", TestData.Xml(dept, "/Resp/RespCode"));
            Assert.Equal(1, Count(dept, "/Resp/Dept"));
            // Here Code carries the department's DEPT_ID, not its DEPT_CODE, and the DeptCode
            // filter below is matched against that id.
            Assert.Equal(f.DeptId, TestData.Xml(dept, "/Resp/Dept/Code"));
            Assert.Equal(Day(f), TestData.Xml(dept, "/Resp/Dept/WorkDate"));
            // TimeEnd is cycle 1's end (12:00) as EnsureCycles defines it.
            Assert.Equal("12:00:00", TestData.Xml(dept, "/Resp/Dept/TimeEnd"));
            Assert.Equal("2", TestData.Xml(dept, "/Resp/Dept/Count"));
            Assert.Equal(0, Count(new ArsServices2().QueryDept(As2Req(f.HospitalId, "3", "no-such-dept")), "/Resp/Dept"));

            string doc = new ArsServices2().QueryDoctor(As2Req(f.HospitalId, "3", ""));
            Assert.Equal("10000", TestData.Xml(doc, "/Resp/RespCode"));
            // DocCode carries the doctor's USER_SYS_ID, and SID the schedule id.
            Assert.Equal(f.DocId, TestData.Xml(doc, "/Resp/Doctor/DocCode"));
            Assert.Equal("主任医师", TestData.Xml(doc, "/Resp/Doctor/Title"));
            Assert.Equal("2", TestData.Xml(doc, "/Resp/Doctor/Count"));
            Assert.Equal(f.ScheduleId.ToString(), TestData.Xml(doc, "/Resp/Doctor/SID"));
        }

        [Fact]
        public void QueryDeptCountsAndListsOnlyTheSchedulesOfValidDoctors()
        {
            Fixture f = TestData.NewFixture();
            TestData.Order(f, 0, "0");
            // an invalidated doctor: a booked schedule in f's department and the only schedule of another department
            Fixture invalid = new Fixture { HospitalId = f.HospitalId, DeptId = f.DeptId, DocId = TestData.Unique("U") };
            // An invalidated doctor in the fixture's department, with a 10:00 schedule in cycle 1
            // and a booked register on it.
            TestData.Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME, FLAG_INVALID) VALUES (@p0, @p1, @p2, @p3, '赵医生', TRUE)", invalid.DocId, f.HospitalId, f.DeptId, TestData.Unique("UC"));
            TestData.AddSchedule(invalid, f.WorkDate, 1, "10:00", "10:30");
            TestData.Order(invalid, 0, "0");
            // Switching DeptId only after the first schedule and order matters: AddSchedule reads
            // the fixture's DeptId at call time, and Order takes the department from the schedule,
            // so the booked register stays in the fixture's department.
            invalid.DeptId = TestData.Unique("D");
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME) VALUES (@p0, @p1, @p2, '外科')", invalid.DeptId, f.HospitalId, TestData.Unique("DC"));
            // The new department's only schedule belongs to the invalid doctor, so the department
            // must not appear.
            TestData.AddSchedule(invalid, f.WorkDate, 1, "09:00");

            string dept = new ArsServices2().QueryDept(As2Req(f.HospitalId, "3", ""));
            // One Dept only, with a Count of 2 from the fixture's schedule alone; the invalid
            // doctor's booking and schedule add nothing.
            Assert.Equal(1, Count(dept, "/Resp/Dept"));
            Assert.Equal("2", TestData.Xml(dept, "/Resp/Dept/Count"));
            Assert.Equal("2", TestData.Xml(new ArsServices2().QueryDoctor(As2Req(f.HospitalId, "3", "")), "/Resp/Doctor/Count"));
        }

        [Fact]
        public void QueryDoctorKeepsTheDoctorsOfTheGivenDeptDoctorCodeAndName()
        {
            Fixture f = TestData.NewFixture();
            // A second department and doctor in the same hospital; HospitalId is left unset
            // because AddSchedule does not use it.
            Fixture other = new Fixture { DeptId = TestData.Unique("D"), DocId = TestData.Unique("U") };
            TestData.Exec("INSERT INTO MASSUN.DEPARTMENT (DEPT_ID, HOSPITAL_ID, DEPT_CODE, DEPT_NAME) VALUES (@p0, @p1, @p2, '外科')", other.DeptId, f.HospitalId, TestData.Unique("DC"));
            TestData.Exec("INSERT INTO MASSUN.SYS_USER (USER_SYS_ID, HOSPITAL_ID, DEPT_ID, USER_CODE, USER_NAME) VALUES (@p0, @p1, @p2, @p3, '王医生')", other.DocId, f.HospitalId, other.DeptId, TestData.Unique("UC"));
            TestData.AddSchedule(other, f.WorkDate, 1, "09:00");

            string byDept = new ArsServices2().QueryDoctor(As2Req(f.HospitalId, "3", other.DeptId));
            Assert.Equal(1, Count(byDept, "/Resp/Doctor"));
            Assert.Equal(other.DocId, TestData.Xml(byDept, "/Resp/Doctor/DocCode"));
            // The DoctorCode filter is matched against USER_SYS_ID (the fixture's DocId).
            string byCode = new ArsServices2().QueryDoctor(As2Req(f.HospitalId, "3", "").Replace("<DoctorCode></DoctorCode>", "<DoctorCode>" + f.DocId + "</DoctorCode>"));
            Assert.Equal(1, Count(byCode, "/Resp/Doctor"));
            Assert.Equal(f.DocId, TestData.Xml(byCode, "/Resp/Doctor/DocCode"));
            // "王" appears only in 王医生, the other department's doctor.
            string byName = new ArsServices2().QueryDoctor(As2Req(f.HospitalId, "3", "").Replace("<DoctorName></DoctorName>", "<DoctorName>王</DoctorName>"));
            Assert.Equal(1, Count(byName, "/Resp/Doctor"));
            Assert.Equal(other.DocId, TestData.Xml(byName, "/Resp/Doctor/DocCode"));
        }

        [Fact]
        public void QueryDeptRefusesOtherTypesSchedulingOffAndBadXml()
        {
            // Only Type 3 is supported; type 1 is refused by message without touching data.
            Assert.Equal("不支持此类型查询", TestData.Xml(new ArsServices2().QueryDept(As2Req("h", "1", "")), "/Resp/RespMessage"));
            // Unparseable XML yields RespCode -20000 rather than an exception, and the
            // Request/Response service answers malformed input with ResultCode 1111.
            Assert.Equal("-20000", TestData.Xml(new ArsServices2().QueryDept("<Req><TransactionCode>"), "/Resp/RespCode"));
            Assert.Equal("1111", TestData.Xml(new convenience().queryAppointTimes("<Request>"), "/Response/ResultCode"));
            string scheduling = Common.ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "IsWatchSchedultNew");
            try
            {
                // Turning IsWatchSchedultNew off makes QueryDept refuse with -14444 before any
                // hospital lookup, so the hospital id "h" needs no data.
                TestData.SetConfig("MZSK_CONFIG", "WatchSchedultConfig", "IsWatchSchedultNew", "0");
                string off = new ArsServices2().QueryDept(As2Req("h", "3", ""));
                Assert.Equal("-14444", TestData.Xml(off, "/Resp/RespCode"));
                Assert.Equal("未开启排班功能", TestData.Xml(off, "/Resp/RespMessage"));
            }
            finally
            {
                TestData.SetConfig("MZSK_CONFIG", "WatchSchedultConfig", "IsWatchSchedultNew", scheduling);
            }
        }

        [Fact]
        public void QueryNumbersListsFreePointsOfTheSchedule()
        {
            Fixture f = TestData.NewFixture();
            TestData.Order(f, 1, "0");
            // Booking point 1 (08:30) leaves 08:00 and 09:00 as the free points of the schedule.
            string answer = new ArsServices2().QueryNumbers("<root><SID>" + f.ScheduleId + "</SID></root>");
            Assert.Equal("1", TestData.Xml(answer, "/root/Success"));
            // InnerText of Rows concatenates each free point's id and time, e.g.
            // "<id0>08:00:00<id2>09:00:00".
            Assert.Equal(f.TimeDianIds[0] + "08:00:00" + f.TimeDianIds[2] + "09:00:00", TestData.Xml(answer, "/root/Rows"));
            // ValidTime echoes the AppointPatWaitTime setting.
            Assert.Equal(Common.ConfigMZYSZ.GetConfigValueForValue("AppointPatOutCall", "AppointPatWaitTime"), TestData.Xml(answer, "/root/ValidTime"));

            // A SID that matches no schedule gives Success 0 and an error message instead of an
            // exception.
            string unknown = new ArsServices2().QueryNumbers("<root><SID>x</SID></root>");
            Assert.Equal("0", TestData.Xml(unknown, "/root/Success"));
            Assert.Equal("未获取到相应排班", TestData.Xml(unknown, "/root/ErrMsg"));
        }

        [Fact]
        public void QueryAppointmentRecordListsRegistersWithCancelledOnes()
        {
            Fixture f = TestData.NewFixture();
            TestData.Order(f, 0, "0");
            TestData.Order(f, 1, "2");
            // A whole-day range on the work date, closing the root element opened by each request
            // below.
            string range = "<DateBegin>" + Day(f) + " 00:00</DateBegin><DateEnd>" + Day(f) + " 23:59</DateEnd></root>";

            string answer = new ArsServices2().QueryAppointmentRecord("<root><HospitalId>" + f.HospitalId + "</HospitalId><DeptCode>" + f.DeptId + "</DeptCode><DocCode></DocCode>" + range);
            Assert.Equal("1", TestData.Xml(answer, "/root/Success"));
            // Both the booked and the cancelled register are listed; Record[1] is the 08:00
            // booking and Record[2] carries state 2.
            Assert.Equal(2, Count(answer, "//Record"));
            Assert.Equal(Day(f) + " 08:00:00", TestData.Xml(answer, "//Record[1]/AppointmentTime"));
            Assert.Equal("C001", TestData.Xml(answer, "//Record[1]/CardNo"));
            Assert.Equal(f.DocName, TestData.Xml(answer, "//Record[1]/DocName"));
            Assert.Equal("2", TestData.Xml(answer, "//Record[2]/AppointmentStatus"));

            // A doctor code matching no one yields no Record elements.
            string otherDoc = new ArsServices2().QueryAppointmentRecord("<root><HospitalId>" + f.HospitalId + "</HospitalId><DeptCode></DeptCode><DocCode>no-such-doc</DocCode>" + range);
            Assert.Equal(0, Count(otherDoc, "//Record"));
        }
    }
}
