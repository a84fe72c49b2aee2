/*
 * Integration tests that drive the booking web services against a real database. Each test builds
 * fresh data through TestData fixtures, sends a request in the format that service expects, and
 * reads fields from the XML answer by XPath. It then checks the stored register row directly. The
 * helpers build the requests: AsXml and As2Xml for the two ARS services, Fields for the shared
 * JSON body, BookXml for its XML form, and Query for the status query. The cases cover card and
 * card-less booking, taken and past points, unknown and duplicate cards, cancel rules, status
 * queries and a commit race.
 */
using System;
using System.Configuration;
using System.Threading;
using System.Threading.Tasks;
using ARSWebService;
using ARSWebService.ArsService_dortavik;
using Npgsql;
using Xunit;

namespace Tests
{
    public class BookingTests
    {
        /// <summary>
        /// A patient with a card of that number; returns the patient's OUT_PAT_ID.
        /// </summary>
        private static string Card(string cardId)
        {
            string outPatId = TestData.Unique("P");
            TestData.Exec("INSERT INTO MASSUN.OUT_PAT (OUT_PAT_ID, PAT_NAME) VALUES (@p0, '持卡人')", outPatId);
            TestData.Exec("INSERT INTO MASSUN.REGISTER_CARD (CARD_ID, OUT_PAT_ID) VALUES (@p0, @p1)", cardId, outPatId);
            return outPatId;
        }
        /// <summary>
        /// Reads one column of a register row and returns null when the id has no row; the value
        /// keeps its database type, so dates and integers compare as such.
        /// </summary>
        private static object Column(string column, string registerId)
        {
            return TestData.Scalar("SELECT " + column + " FROM MASSUN.REGISTER WHERE REGISTER_ID = @p0::INT", registerId);
        }

        /// <summary>
        /// Builds an ARS booking request for the fixture's point i, with time appended to the work
        /// date. As the tests use it, type 1 carries a card number in OutPatCode and type 2 carries
        /// an identity number there.
        /// </summary>
        private static string AsXml(Fixture f, string type, string code, int i, string time)
        {
            return "<data><Type>" + type + "</Type><OutPatCode>" + code + "</OutPatCode><DocId>" + f.DocId + "</DocId><AppointmentTimeId>" + f.TimeDianIds[i]
                + "</AppointmentTimeId><AppointmentTime>" + f.WorkDate.ToString("yyyy-MM-dd ") + time + "</AppointmentTime><AppointmentSource>3</AppointmentSource></data>";
        }

        /// <summary>
        /// Builds the same kind of request for the second ARS service. IDCARD varies with the point
        /// index, while AppointmentLongTime is always 08:00, whichever point is chosen.
        /// </summary>
        private static string As2Xml(Fixture f, string type, string card, int i)
        {
            return "<data><Type>" + type + "</Type><OutPatCode>" + card + "</OutPatCode><PatName>赵六</PatName><IDCARD>ID" + i + "</IDCARD><PatSex>1</PatSex><PatBirthDate>1990-01-01</PatBirthDate>"
                + "<PatAddress>街</PatAddress><PatCompany>厂</PatCompany><PatMobilPhone>137</PatMobilPhone><PatHomePhone>010</PatHomePhone><RelationShip>0</RelationShip><DocId>" + f.DocId
                + "</DocId><AppointmentTimeId>" + f.TimeDianIds[i] + "</AppointmentTimeId><AppointmentLongTime>" + f.WorkDate.ToString("yyyy-MM-dd") + " 08:00:00</AppointmentLongTime><AppointmentType>0</AppointmentType></data>";
        }

        /// <summary>
        /// The fields of a booking as a JSON object's body.
        /// </summary>
        private static string Fields(Fixture f, string start, string end)
        {
            return "\"HospitalMark\":\"" + f.HospitalMark + "\",\"SourceID\":\"1\",\"ServiceDate\":\"" + f.WorkDate.ToString("yyyy-MM-dd") + "\",\"DepartmentCode\":\"" + f.DeptCode
                + "\",\"DoctorCode\":\"" + f.DocCode + "\",\"StartTime\":\"" + start + "\",\"EndTime\":\"" + end + "\",\"PatientName\":\"王五\",\"Phone\":\"138\",\"CardNo\":\"ID1\"";
        }

        /// <summary>
        /// convenience.bookOrder request; extra holds more elements (CardCode, RecordId).
        /// </summary>
        private static string BookXml(Fixture f, string start, string end = "", string extra = "")
        {
            // The regular expression turns each "Key":"Value" pair and its trailing comma into
            // <Key>Value</Key>, so "StartTime":"08:00", becomes <StartTime>08:00</StartTime>; the
            // extra elements are appended untouched.
            return "<Request>" + System.Text.RegularExpressions.Regex.Replace(Fields(f, start, end), "\"(\\w+)\":\"([^\"]*)\",?", "<$1>$2</$1>") + extra + "</Request>";
        }

        private static string Query(Fixture f, string start, string end)
        {
            // Every filter except the date range is left empty, and DateFlag is 0.
            return new convenience().queryOrdersStatus("<Request><HospitalMark>" + f.HospitalMark + "</HospitalMark><StartDate>" + start + "</StartDate><EndDate>" + end
                + "</EndDate><DateFlag>0</DateFlag><OrderCode></OrderCode><PatientName></PatientName><Phone></Phone><CardNo></CardNo></Request>");
        }

        [Fact]
        public void ArsServicesBooksWithAndWithoutCardButNotATakenTime()
        {
            Fixture f = TestData.NewFixture();
            string card = TestData.Unique("C");
            string outPatId = Card(card);
            string xml = new ArsServices().AddAppointmentInfo(AsXml(f, "1", card, 0, "08:00:00"));
            // A card booking succeeds. The register takes the card's OUT_PAT_ID and the
            // cardholder's stored name, its visit time is the work date at 08:00, and its creator
            // is the requesting doctor.
            Assert.Equal("1", TestData.Xml(xml, "//FlagSuc"));
            string id = TestData.Xml(xml, "//ReturnValue");
            Assert.Equal(outPatId, Column("OUT_PAT_ID", id));
            Assert.Equal("持卡人", Column("REGISTER_NAME", id));
            Assert.Equal(f.WorkDate.AddHours(8), Column("REGISTER_TIME2", id));
            Assert.Equal(f.DocId, Column("CREATE_USER", id));

            // booked by another staff account: the register's doctor is the time point's
            Fixture staff = TestData.NewFixture();
            xml = new ArsServices().AddAppointmentInfo(AsXml(f, "2", "110101", 1, "08:30:00").Replace(f.DocId, staff.DocId));
            id = TestData.Xml(xml, "//ReturnValue");
            // Card-less bookings store -1 as OUT_PAT_ID and keep the identity number that was
            // given in OutPatCode.
            Assert.Equal("-1", Column("OUT_PAT_ID", id));
            Assert.Equal("110101", Column("ID_CARD", id));
            Assert.Equal(f.DocId, Column("DOC_ID", id));
            Assert.Equal(staff.DocId, Column("CREATE_USER", id));

            // Point 0 is already taken by the first booking, so this request is refused with the
            // taken message.
            xml = new ArsServices().AddAppointmentInfo(AsXml(f, "2", "110102", 0, "08:00:00"));
            Assert.Equal("0", TestData.Xml(xml, "//FlagSuc"));
            Assert.Equal("该时间点已被预约！", TestData.Xml(xml, "//ErrMsg"));
        }

        [Fact]
        public void ArsServicesReportsABookingWhoseCommitFails()
        {
            Fixture f = TestData.NewFixture();
            using (NpgsqlConnection other = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["massun"].ConnectionString))
            {
                other.Open();
                // The transaction on the other connection stays open so that the racing insert is
                // uncommitted while the service books.
                NpgsqlTransaction tran = other.BeginTransaction();
                // a racing booking of the same time point, not yet committed: the check finds the point free, the commit waits for it
                NpgsqlCommand racer = new NpgsqlCommand("INSERT INTO MASSUN.REGISTER (HOSPITAL_ID, DEPT_ID, DOC_ID, TIME_DIAN_ID, REGISTER_TIME2) VALUES (@h, @d, @u, @t, LOCALTIMESTAMP)", other);
                racer.Parameters.AddWithValue("h", f.HospitalId);
                racer.Parameters.AddWithValue("d", f.DeptId);
                racer.Parameters.AddWithValue("u", f.DocId);
                racer.Parameters.AddWithValue("t", f.TimeDianIds[0]);
                racer.ExecuteNonQuery();
                Task<string> booking = Task.Run(() => new ArsServices().AddAppointmentInfo(AsXml(f, "2", "110103", 0, "08:00:00")));
                // Polls every 50 ms, for at most 200 rounds (about 10 seconds), until some session
                // waits on a lock or the booking finishes. COUNT returns bigint, hence the
                // comparison with 0L.
                for (int i = 0; i < 200 && !booking.IsCompleted && Equals(TestData.Scalar("SELECT COUNT(*) FROM pg_stat_activity WHERE wait_event_type = 'Lock'"), 0L); i++)
                {
                    Thread.Sleep(50);
                }
                // Committing the racer releases the waiting booking, which must then report
                // FlagSuc 0 and no id.
                tran.Commit();
                Assert.Equal("0", TestData.Xml(booking.Result, "//FlagSuc"));
                Assert.Equal("", TestData.Xml(booking.Result, "//ReturnValue"));
            }
            // Only the racer's row exists for the point, so the failed booking left nothing
            // behind.
            Assert.Equal(1L, TestData.Scalar("SELECT COUNT(*) FROM MASSUN.REGISTER WHERE TIME_DIAN_ID = @p0", f.TimeDianIds[0]));
        }

        [Fact]
        public void ArsServicesCancelsOnlyBeforeTheVisit()
        {
            Fixture f = TestData.NewFixture();
            string id = TestData.Order(f, 0, "0");
            // An unvisited future appointment is cancelled and becomes void, state 2.
            string xml = new ArsServices().CancelOrder("<data><RegisterId>" + id + "</RegisterId></data>");
            Assert.Equal("1", TestData.Xml(xml, "//FlagSuc"));
            Assert.Equal("2", Column("ORDER_STATE", id));

            // With a fixture one day back the visit time has passed, so the cancel is refused and
            // the state stays 0.
            Fixture past = TestData.NewFixture(-1);
            id = TestData.Order(past, 0, "0");
            xml = new ArsServices().CancelOrder("<data><RegisterId>" + id + "</RegisterId></data>");
            Assert.Equal("0", TestData.Xml(xml, "//FlagSuc"));
            Assert.Equal("已过就诊时间，不可取消预约！", TestData.Xml(xml, "//ErrMsg"));
            Assert.Equal("0", Column("ORDER_STATE", id));
        }

        [Fact]
        public void ArsServices2BooksWithAndWithoutCardButNotATakenTime()
        {
            Fixture f = TestData.NewFixture();
            string card = TestData.Unique("C");
            string outPatId = Card(card);
            string xml = new ArsServices2().AddAppointmentInfo(As2Xml(f, "1", card, 0));
            // The second ARS service stores the card number, the card's patient and name, and the
            // request's mobile number as APPOINTOR_MOBILE.
            Assert.Equal("1", TestData.Xml(xml, "//Success"));
            string id = TestData.Xml(xml, "//RegisterId");
            Assert.Equal(card, Column("REGISTER_CARD_ID", id));
            Assert.Equal(outPatId, Column("OUT_PAT_ID", id));
            Assert.Equal("持卡人", Column("REGISTER_NAME", id));
            Assert.Equal("137", Column("APPOINTOR_MOBILE", id));

            // Card-less booking of point 1: the name comes from the request and OUT_PAT_ID is -1.
            // The visit time is 08:30, taken from the point, even though AppointmentLongTime says
            // 08:00.
            xml = new ArsServices2().AddAppointmentInfo(As2Xml(f, "2", "", 1));
            id = TestData.Xml(xml, "//RegisterId");
            Assert.Equal("赵六", Column("REGISTER_NAME", id));
            Assert.Equal("-1", Column("OUT_PAT_ID", id));
            Assert.Equal(f.WorkDate.AddHours(8.5), Column("REGISTER_TIME2", id));
            // Repeating the same request for the now-taken point must fail.
            Assert.Equal("0", TestData.Xml(new ArsServices2().AddAppointmentInfo(As2Xml(f, "2", "", 1)), "//Success"));
        }

        [Fact]
        public void ArsServices2CancelsAnOrder()
        {
            Fixture f = TestData.NewFixture();
            string id = TestData.Order(f, 0, "0");
            Assert.Equal("1", TestData.Xml(new ArsServices2().CancelOrder("<root><RegisterId>" + id + "</RegisterId></root>"), "//Success"));
            Assert.Equal("2", Column("ORDER_STATE", id));
            // A second cancel of the same, now void, order is refused.
            Assert.Equal("0", TestData.Xml(new ArsServices2().CancelOrder("<root><RegisterId>" + id + "</RegisterId></root>"), "//Success"));
        }

        [Fact]
        public void ConvenienceBooksWithAndWithoutCardAndOnceARecord()
        {
            Fixture f = TestData.NewFixture();
            string record = TestData.Unique("R");
            string xml = new convenience().bookOrder(BookXml(f, "08:00", "", "<RecordId>" + record + "</RecordId>"));
            // ResultCode 0000 means success. The answer gives the 08:00 point, queue number 1 and
            // the fixture doctor's name, and the request's CardNo is stored as ID_CARD.
            Assert.Equal("0000", TestData.Xml(xml, "//ResultCode"));
            Assert.Equal("08:00:00", TestData.Xml(xml, "//RangeTime2"));
            Assert.Equal("1", TestData.Xml(xml, "//ShowNo"));
            Assert.Equal(f.DocName, TestData.Xml(xml, "//DoctorName"));
            string id = TestData.Xml(xml, "//OrderCode");
            Assert.Equal("ID1", Column("ID_CARD", id));
            Assert.Equal(f.DeptId, Column("DEPT_ID", id));

            // The same RecordId with a wider range returns the existing order instead of booking
            // another point.
            xml = new convenience().bookOrder(BookXml(f, "08:00", "09:00", "<RecordId>" + record + "</RecordId>"));
            Assert.Equal(id, TestData.Xml(xml, "//OrderCode"));

            string card = TestData.Unique("C");
            string outPatId = Card(card);
            // A card booking over 08:00–09:00 skips the taken 08:00 point and gets 08:30.
            // OUT_PAT_ID comes from the card, but the name comes from the request.
            xml = new convenience().bookOrder(BookXml(f, "08:00", "09:00", "<CardCode>" + card + "</CardCode>"));
            id = TestData.Xml(xml, "//OrderCode");
            Assert.Equal("08:30:00", TestData.Xml(xml, "//RangeTime2"));
            Assert.Equal(outPatId, Column("OUT_PAT_ID", id));
            Assert.Equal("王五", Column("REGISTER_NAME", id));
        }

        [Fact]
        public void ConvenienceBooksInItsOwnHospitalWhenAnotherSharesTheDepartmentCode()
        {
            Fixture f = TestData.NewFixture(), g = TestData.NewFixture();
            // Gives g's department the same code as f's, so a code alone is ambiguous; each
            // booking must land in the department of its own hospital mark.
            TestData.Exec("UPDATE MASSUN.DEPARTMENT SET DEPT_CODE = @p0 WHERE DEPT_ID = @p1", f.DeptCode, g.DeptId);
            g.DeptCode = f.DeptCode;
            foreach (Fixture h in new[] { f, g })
            {
                string xml = new convenience().bookOrder(BookXml(h, "08:00"));
                Assert.Equal("0000", TestData.Xml(xml, "//ResultCode"));
                Assert.Equal(h.DeptId, Column("DEPT_ID", TestData.Xml(xml, "//OrderCode")));
            }
        }

        [Fact]
        public void ConvenienceRefusesTakenPastUnknownCardDoubleCardAndInvalidStaff()
        {
            Fixture f = TestData.NewFixture(1, 1, "08:00");
            // The first 08:00 booking succeeds, and a repeat at 08:00 then reports that no number
            // is available.
            Assert.Equal("0000", TestData.Xml(new convenience().bookOrder(BookXml(f, "08:00")), "//ResultCode"));
            Assert.Equal("该时间段内无可用号源", TestData.Xml(new convenience().bookOrder(BookXml(f, "08:00")), "//ResultMsg"));

            Fixture past = TestData.NewFixture(-1);
            // A fixture one day back is refused as past the appointment time.
            Assert.Equal("已过预约时间点，不可进行过点预约", TestData.Xml(new convenience().bookOrder(BookXml(past, "08:00")), "//ResultMsg"));

            Fixture g = TestData.NewFixture();
            string card = TestData.Unique("C");
            // An unknown card number is refused; registering the same number twice then triggers
            // the duplicate-card refusal.
            Assert.Equal("没找到有效的就诊卡信息", TestData.Xml(new convenience().bookOrder(BookXml(g, "08:00", "", "<CardCode>" + card + "</CardCode>")), "//ResultMsg"));
            Card(card);
            Card(card);
            Assert.Equal("存在同卡号的就诊卡", TestData.Xml(new convenience().bookOrder(BookXml(g, "08:00", "", "<CardCode>" + card + "</CardCode>")), "//ResultMsg"));

            // Flagging the doctor's system account invalid blocks any booking with that doctor.
            TestData.Exec("UPDATE MASSUN.SYS_USER SET FLAG_INVALID = TRUE WHERE USER_SYS_ID = @p0", g.DocId);
            Assert.Equal("工作人员系统账号信息已经作废！", TestData.Xml(new convenience().bookOrder(BookXml(g, "08:00")), "//ResultMsg"));
            // None of the refused requests for the past or invalidated doctors wrote a register.
            Assert.Equal(0L, TestData.Scalar("SELECT COUNT(*) FROM MASSUN.REGISTER WHERE DOC_ID IN (@p0, @p1)", past.DocId, g.DocId));
        }

        [Fact]
        public void ConvenienceCancelFreesTheTimeAndARepeatIsDone()
        {
            Fixture f = TestData.NewFixture(1, 1, "08:00");
            string id = TestData.Xml(new convenience().bookOrder(BookXml(f, "08:00")), "//OrderCode");
            string cancel = "<Request><HospitalMark>" + f.HospitalMark + "</HospitalMark><OrderCode>" + id + "</OrderCode></Request>";
            // The cancel sets state 2 and records operator 1, and cancelling again still answers
            // 0000.
            Assert.Equal("0000", TestData.Xml(new convenience().cancelOrder(cancel), "//ResultCode"));
            Assert.Equal("2", Column("ORDER_STATE", id));
            Assert.Equal("1", Column("CANCEL_OPERATOR", id));
            Assert.Equal("0000", TestData.Xml(new convenience().cancelOrder(cancel), "//ResultCode"));
            // The cancelled 08:00 point is free again, so a new booking there succeeds.
            string xml = new convenience().bookOrder(BookXml(f, "08:00"));
            Assert.Equal("0000", TestData.Xml(xml, "//ResultCode"));
            string again = TestData.Xml(xml, "//OrderCode");

            // Once the new order is marked visited, its cancel fails with the visited message
            // prefixed by 失败.
            TestData.Exec("UPDATE MASSUN.REGISTER SET ORDER_STATE = '1' WHERE REGISTER_ID = @p0::INT", again);
            xml = new convenience().cancelOrder(cancel.Replace(">" + id + "<", ">" + again + "<"));
            Assert.Equal("失败该预约记录已经就诊，不可取消！", TestData.Xml(xml, "//ResultMsg"));
        }

        [Fact]
        public void ConvenienceQueryShowsEachStateAndOverdue()
        {
            Fixture f = TestData.NewFixture();
            // Adds an afternoon schedule two days before the work date; the query range below
            // covers both days.
            TestData.AddSchedule(f, f.WorkDate.AddDays(-2), 2, "14:00");
            // Creates orders in states 0, 0, 1 and 2; the listing starts with the older afternoon
            // one.
            TestData.Order(f, 3, "0");
            TestData.Order(f, 0, "0");
            TestData.Order(f, 1, "1");
            TestData.Order(f, 2, "2");
            string xml = Query(f, f.WorkDate.AddDays(-2).ToString("yyyy-MM-dd"), f.WorkDate.ToString("yyyy-MM-dd"));
            Assert.Equal("4", TestData.Xml(xml, "//CycleNum"));
            // Statuses in list order: overdue for the past unvisited order, then booked, visited
            // and void.
            Assert.Equal("超期预约已就诊作废", string.Concat(Array.ConvertAll(new[] { 1, 2, 3, 4 }, i => TestData.Xml(xml, "//OrderInfo[" + i + "]/AppointStatus"))));
            // The session is PM for the 14:00 schedule and AM for the morning one; the fee and the
            // doctor code come from the fixture.
            Assert.Equal("PM", TestData.Xml(xml, "//OrderInfo[1]/SessionCode"));
            Assert.Equal("AM", TestData.Xml(xml, "//OrderInfo[2]/SessionCode"));
            Assert.Equal("08:30:00", TestData.Xml(xml, "//OrderInfo[3]/StartTime"));
            Assert.Equal(f.DocCode, TestData.Xml(xml, "//OrderInfo[2]/DoctorCode"));
            Assert.Equal("12.50", TestData.Xml(xml, "//OrderInfo[2]/RegFee"));
            // A start of 13:00 on the work date excludes the morning visits and the earlier day,
            // so the answer is success with zero orders.
            xml = Query(f, f.WorkDate.ToString("yyyy-MM-dd 13:00:00"), f.WorkDate.ToString("yyyy-MM-dd"));
            Assert.Equal("0000", TestData.Xml(xml, "//ResultCode"));
            Assert.Equal("0", TestData.Xml(xml, "//CycleNum"));
        }

        [Fact]
        public void ConvenienceCancelClinicPayMarksPaymentAndCancels()
        {
            Fixture f = TestData.NewFixture();
            string id = TestData.Order(f, 0, "0");
            // Payment state 3 is stored, and the order is voided as well.
            string xml = new convenience().cancelClinicPay("<Request><HisRegisterID>" + id + "</HisRegisterID><PayState>3</PayState></Request>");
            Assert.Equal("0000", TestData.Xml(xml, "//ResultCode"));
            Assert.Equal("3", Column("PAY_STATE", id));
            Assert.Equal("2", Column("ORDER_STATE", id));
            // An unknown register id is answered with 失败 alone.
            Assert.Equal("失败", TestData.Xml(new convenience().cancelClinicPay("<Request><HisRegisterID>-1</HisRegisterID><PayState>3</PayState></Request>"), "//ResultMsg"));
        }

        [Fact]
        public void InterconnectionBooksFromJson()
        {
            Fixture f = TestData.NewFixture();
            // The JSON variant takes the same fields plus AppointmentSource, which is stored as
            // the integer 5.
            string xml = new InterconnectionForArs().bookOrder("bookOrder", "{" + Fields(f, "08:00", "") + ",\"AppointmentSource\":\"5\"}");
            Assert.Equal("0000", TestData.Xml(xml, "//ResultCode"));
            Assert.Equal("08:00:00", TestData.Xml(xml, "//RangeTime2"));
            Assert.Equal(5, Column("APPOINTMENT_SOURCE", TestData.Xml(xml, "//OrderCode")));
        }

        [Fact]
        public void InterconnectionCancelsFromJson()
        {
            Fixture f = TestData.NewFixture();
            string id = TestData.Order(f, 0, "0");
            // A null Remark is accepted.
            string json = "{\"HospitalMark\":\"" + f.HospitalMark + "\",\"OrderCode\":\"" + id + "\",\"Remark\":null}";
            Assert.Equal("0000", TestData.Xml(new InterconnectionForArs().cancelOrder("cancelOrder", json), "//ResultCode"));
            Assert.Equal("2", Column("ORDER_STATE", id));
            // An unknown order id yields the not-found message behind 失败.
            Assert.Equal("失败未找到该预约记录！", TestData.Xml(new InterconnectionForArs().cancelOrder("cancelOrder", json.Replace(id, "-1")), "//ResultMsg"));
        }

        [Fact]
        public void InterconnectionQueriesByOrderAndAppointDay()
        {
            Fixture f = TestData.NewFixture();
            string id = TestData.Order(f, 1, "0");
            TestData.Order(f, 2, "0");
            string today = TestData.Now.ToString("yyyy-MM-dd");
            // Start and end are today while the visit is on the work date, with DateFlag 1; the
            // OrderCode filter leaves one of the two orders.
            string xml = new InterconnectionForArs().queryOrdersStatus("queryOrdersStatus", "{\"HospitalMark\":\"" + f.HospitalMark + "\",\"StartDate\":\"" + today + "\",\"EndDate\":\"" + today
                + "\",\"DateFlag\":\"1\",\"OrderCode\":\"" + id + "\",\"PatientName\":\"李四\",\"Phone\":\"139\",\"CardNo\":\"\"}");
            Assert.Equal("1", TestData.Xml(xml, "//CycleNum"));
            Assert.Equal(id, TestData.Xml(xml, "//OrderCode"));
            Assert.Equal(f.DeptName, TestData.Xml(xml, "//DepartmentName"));
            // That order is still unvisited, so its status reads as 预约.
            Assert.Equal("预约", TestData.Xml(xml, "//AppointStatus"));
        }
    }
}
