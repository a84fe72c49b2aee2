/*
 * Checks shared building blocks directly against the database: SystemUserBL lookup by user system
 * id, Transfer's batched SQL, and the config readers' fallback to an empty string. Data is made
 * unique per test through TestData.Unique or NewFixture, so row counts see only the test's own
 * rows.
 */
using System;
using Common;
using Xunit;
using ZYUtilTools;

namespace Tests
{
    public class FoundationTests
    {
        [Fact]
        public void SystemUserIsFoundOnlyWhenItExists()
        {
            Fixture f = TestData.NewFixture();
            SystemUserBL bl = new SystemUserBL(null);
            Model.SystemUser user = bl.GetSystemUserById(f.DocId);
            Assert.Equal(f.HospitalId, user.HospitalId);
            Assert.Equal(f.DeptId, user.DeptId);
            Assert.False(user.IsInvalid);
            // An unknown id yields null rather than an exception.
            Assert.Null(bl.GetSystemUserById("no-such-user"));
            TestData.Exec("UPDATE MASSUN.SYS_USER SET FLAG_INVALID = TRUE WHERE USER_SYS_ID = @p0", f.DocId);
            // An invalidated user is still returned, only with IsInvalid set, so callers must
            // check the flag themselves.
            Assert.True(bl.GetSystemUserById(f.DocId).IsInvalid);
        }

        [Fact]
        public void TransferWritesAllOnExecuteAndNothingOnRollback()
        {
            string name = TestData.Unique("T");
            Transfer rolledBack = new Transfer();
            rolledBack.Add("INSERT INTO MASSUN.ERROR_LOG (FUN_NAME) VALUES (@p0)", name);
            // RollbackTran before ExecuteAll discards the queued insert, so the count stays 0.
            rolledBack.RollbackTran();
            rolledBack.ExecuteAll();
            Assert.Equal(0L, TestData.Scalar("SELECT COUNT(*) FROM MASSUN.ERROR_LOG WHERE FUN_NAME = @p0", name));

            Transfer executed = new Transfer();
            executed.Add("INSERT INTO MASSUN.ERROR_LOG (FUN_NAME) VALUES (@p0)", name);
            executed.Add("INSERT INTO MASSUN.ERROR_LOG (FUN_NAME) VALUES (@p0)", name);
            executed.ExecuteAll();
            Assert.Equal(2L, TestData.Scalar("SELECT COUNT(*) FROM MASSUN.ERROR_LOG WHERE FUN_NAME = @p0", name));

            Transfer failing = new Transfer();
            failing.Add("INSERT INTO MASSUN.ERROR_LOG (FUN_NAME) VALUES (@p0)", name);
            failing.Add("INSERT INTO MASSUN.NO_SUCH_TABLE VALUES (1)");
            // The second statement fails, and the count below stays 2. The first insert of this
            // batch is therefore undone too: a batch writes all or nothing.
            Assert.ThrowsAny<Exception>(() => failing.ExecuteAll());
            Assert.Equal(2L, TestData.Scalar("SELECT COUNT(*) FROM MASSUN.ERROR_LOG WHERE FUN_NAME = @p0", name));
        }

        [Fact]
        public void ConfigValueIsEmptyWhenAbsent()
        {
            // An existing key returns its stored value, here "30".
            Assert.Equal("30", ConfigMZYSZ.GetConfigValueForValue("AppointPatOutCall", "AppointPatWaitTime"));
            Assert.Equal("", ConfigMZSK.GetConfigValueForValue("WatchSchedultConfig", "NoSuchKey"));
            Assert.Equal("", ZYARSBLL.ConfigARS.GetConfigValueForValue("NoSuchConfig", "NoSuchKey"));
            Assert.Equal("", Common.Config.ConfigContent.GetConfigValue("NoSuchSetting"));
            // A table name carrying two schema prefixes is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => new ZYARSBLL.AppointmentDeptInfoBll(null).GetConfig("MASSUN.MASSUN.REGISTER", "x"));
        }
    }
}
