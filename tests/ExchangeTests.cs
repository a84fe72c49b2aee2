/*
 * Drives ARSforHuLianHuTong.HIPMessageServer with an action name and an XML data message, then
 * reads the XML answer's IsFlag, error and nested source nodes. The constructor calls
 * TestData.StartStub for the ESB script on port 8090 before every test, because xUnit builds a new
 * instance for each test. Each test takes a fresh fixture whose DocId is sent as userSysId, and a
 * TestData.Unique message id, so answers and log rows can be tied to one call. Tests that change a
 * setting in the shared config section read its old value first and write it back in finally, so
 * later tests see the original configuration.
 */
using System;
using ARSWebService.ArsService_dortavik;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The regional platform exchange against the ESB stand-in (stubs/esb_stub.py, its records in stubs/esb_data.json).
    /// </summary>
    public class ExchangeTests
    {
        /// <summary>
        /// Config section holding HlHtWebServersWay and ARSWcfUrl, the two settings the last tests
        /// change and restore.
        /// </summary>
        private const string Section = "ARSHuLianHuTongServersConfig";

        public ExchangeTests()
        {
            TestData.StartStub("esb_stub.py", 8090);
        }

        /// <summary>
        /// Values are spliced into the markup as they are. ReceiverId and SenderId are fixed, and
        /// the action-specific nodes are appended after them inside the data element.
        /// </summary>
        private static string Call(string action, string userSysId, string uId, string nodes)
        {
            return new ARSforHuLianHuTong().HIPMessageServer(action, "<data><userSysId>" + userSysId + "</userSysId><uId>" + uId
                + "</uId><ReceiverId>ESB</ReceiverId><SenderId>ARS</SenderId>" + nodes + "</data>");
        }

        /// <summary>
        /// An empty UserId makes the lookup go by UserName, while a non-empty UserId takes
        /// precedence over the name (see MissAnswersTheEsbReasonAsError).
        /// </summary>
        private static string Provider(string userSysId, string uId, string userId, string userName)
        {
            return Call("ProviderDetailsQuery", userSysId, uId, "<birthDate></birthDate><UserId>" + userId + "</UserId><UserName>" + userName + "</UserName>");
        }

        [Fact]
        public void PatientQueryAnswersTheEsbRecord()
        {
            Fixture f = TestData.NewFixture();
            string uId = TestData.Unique("M");
            // TypeValue 90 with outPatId P1002 selects a record in the stub's data. The uId sent
            // here must come back as the acknowledged target message id.
            string result = Call("PatientRegistryFindCandidatesQuery", f.DocId, uId, "<TypeValue>90</TypeValue><outPatId>P1002</outPatId>");
            Assert.Equal("1", TestData.Xml(result, "/data/IsFlag"));
            // The ESB answer is nested under /data/source/data/source, so the service wraps the
            // raw answer beside IsFlag instead of returning it bare.
            Assert.Equal("AA", TestData.Xml(result, "/data/source/data/source/PRPA_IN201306UV02/acknowledgement/@typeCode"));
            Assert.Equal(uId, TestData.Xml(result, "//acknowledgement/targetMessage/id/@extension"));
            Assert.Equal("ARS", TestData.Xml(result, "//PRPA_IN201306UV02/receiver/device/id/@extension"));
            Assert.Equal("P1002", TestData.Xml(result, "//patient/id/@extension"));
            Assert.Equal("王芳", TestData.Xml(result, "//patientPerson/name"));
        }

        [Fact]
        public void ProviderQueryFindsTheProviderByNameWhenNoIdIsGiven()
        {
            Fixture f = TestData.NewFixture();
            string result = Provider(f.DocId, TestData.Unique("M"), "", "陈丽");
            Assert.Equal("1", TestData.Xml(result, "/data/IsFlag"));
            Assert.Equal("D2002", TestData.Xml(result, "//PRPM_IN306011UV01//healthCareProvider/id/@extension"));
            Assert.Equal("副主任医师", TestData.Xml(result, "//healthCareProvider/code/@displayName"));
        }

        [Fact]
        public void OrganizationQueryAnswersTheEsbRecord()
        {
            Fixture f = TestData.NewFixture();
            // No uId is passed, yet the assertion at the end of this test still expects a
            // non-empty target message id in the answer.
            string result = Call("OrganizationDetailQuery", f.DocId, "", "<queryDeptId>O3001</queryDeptId><queryDeptName></queryDeptName>");
            Assert.Equal("1", TestData.Xml(result, "/data/IsFlag"));
            Assert.Equal("O3001", TestData.Xml(result, "//PRPM_IN406110UV01//organization/id/@extension"));
            Assert.Equal("心血管内科", TestData.Xml(result, "//organization/name"));
            Assert.NotEqual("", TestData.Xml(result, "//acknowledgement/targetMessage/id/@extension"));
        }

        [Fact]
        public void MissAnswersTheEsbReasonAsError()
        {
            Fixture f = TestData.NewFixture();
            // The id D9999 misses even though the name exists. The ESB's reason is copied into
            // /data/error and no source node is returned.
            string result = Provider(f.DocId, TestData.Unique("M"), "D9999", "陈丽");
            Assert.Equal("0", TestData.Xml(result, "/data/IsFlag"));
            Assert.Equal("未找到人员：D9999", TestData.Xml(result, "/data/error"));
            Assert.Equal("", TestData.Xml(result, "/data/source"));
        }

        [Fact]
        public void EmptyMessageOrActionIsRefused()
        {
            ARSforHuLianHuTong service = new ARSforHuLianHuTong();
            // No fixture or stub is needed here: empty input is refused before any user lookup or
            // ESB call.
            Assert.Equal("message参数为空", TestData.Xml(service.HIPMessageServer("OrganizationDetailQuery", ""), "/data/error"));
            string result = service.HIPMessageServer("", "<data><userSysId>x</userSysId></data>");
            Assert.Equal("action参数为空", TestData.Xml(result, "/data/error"));
            Assert.Equal("0", TestData.Xml(result, "/data/IsFlag"));
        }

        [Fact]
        public void UnknownOrInvalidatedUserIsRefused()
        {
            Fixture f = TestData.NewFixture();
            string nodes = "<queryDeptId>O3001</queryDeptId><queryDeptName></queryDeptName>";
            // A unique id with no SYS_USER row fails the account lookup. The second call then
            // fails on the invalid flag, so the existence check runs before the invalid check.
            string result = Call("OrganizationDetailQuery", TestData.Unique("NoUser"), "", nodes);
            Assert.Equal("0", TestData.Xml(result, "/data/IsFlag"));
            Assert.Equal("获取工作人员系统账号信息模型失败！", TestData.Xml(result, "/data/error"));
            TestData.Exec("UPDATE MASSUN.SYS_USER SET FLAG_INVALID = TRUE WHERE USER_SYS_ID = @p0", f.DocId);
            result = Call("OrganizationDetailQuery", f.DocId, "", nodes);
            Assert.Equal("工作人员系统账号信息已经作废！", TestData.Xml(result, "/data/error"));
        }

        [Fact]
        public void UrlModeOffSendsNothingAndReportsNoAnswer()
        {
            Fixture f = TestData.NewFixture();
            string old = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue(Section, "HlHtWebServersWay");
            // With HlHtWebServersWay at "0", nothing is sent, and the empty reply becomes the
            // no-answer error.
            TestData.SetConfig("ARS_CONFIG", Section, "HlHtWebServersWay", "0");
            try
            {
                string result = Call("OrganizationDetailQuery", f.DocId, "", "<queryDeptId>O3001</queryDeptId><queryDeptName></queryDeptName>");
                Assert.Equal("0", TestData.Xml(result, "/data/IsFlag"));
                Assert.Equal("接口无响应内容！", TestData.Xml(result, "/data/error"));
            }
            finally
            {
                TestData.SetConfig("ARS_CONFIG", Section, "HlHtWebServersWay", old);
            }
        }

        [Fact]
        public void UnreachableEsbIsLoggedAndRefused()
        {
            Fixture f = TestData.NewFixture();
            string uId = TestData.Unique("M");
            string old = ZYARSBLL.ConfigARSForHLHT.GetConfigValueForValue(Section, "ARSWcfUrl");
            // Nothing listens on loopback port 1, so the connection fails and the service takes
            // its logged error path.
            TestData.SetConfig("ARS_CONFIG", Section, "ARSWcfUrl", "http://127.0.0.1:1/esb");
            try
            {
                string result = Call("PatientRegistryFindCandidatesQuery", f.DocId, uId, "<TypeValue></TypeValue><outPatId>P1001</outPatId>");
                Assert.Equal("0", TestData.Xml(result, "/data/IsFlag"));
                // Matching MESSAGE on the unique uId counts only this call's log row, so rows left
                // by other tests cannot change the count of one.
                Assert.Equal(1L, TestData.Scalar("SELECT COUNT(*) FROM MASSUN.ERROR_LOG WHERE FUN_NAME = 'ExecHIPMessageServer' AND CLASS_NAME = 'WebServiceIntercommection' AND MESSAGE LIKE @p0", "%" + uId + "%"));
            }
            finally
            {
                TestData.SetConfig("ARS_CONFIG", Section, "ARSWcfUrl", old);
            }
        }
    }
}
