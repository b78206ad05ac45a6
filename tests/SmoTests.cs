/*
 * Exercises WsSMOCh through its dynamic interface against SQL instances registered with
 * SqlInstances. The registry is reached statically, so each test uses its own instance name.
 * Checker adds one host and uses Windows authentication when no login is given. Queries go through
 * Host.Run, and each test stops its own checkers because the class has no Dispose.
 */
using System;
using System.Threading;
using Microsoft.SqlServer.Management.Smo;
using SmoStandIn;
using Xunit;

namespace Tests
{
    public class SmoTests
    {
        static dynamic Checker(string instance, string login = null, string password = null)
        {
            dynamic checker = new WsSMOCh.WsSMOCh();
            checker.AddHost(new WsSMOCh.ConnectionProperties
            {
                Instance = instance, WindowsAuth = login == null, Username = login, Password = password
            });
            return checker;
        }

        [Fact]
        public void SqlStatus()
        {
            SqlInstances.Add("sqlst").AddDatabase("app")
                .AddDatabase("old", DatabaseStatus.Offline | DatabaseStatus.AutoClosed)
                .AddDatabase("solo", DatabaseStatus.Normal, DatabaseUserAccess.Single);
            var checker = Checker("SQLST");
            // Instance names that differ only in case give equal hash codes, and queries to sqlst
            // reach the host added as SQLST.
            Assert.Equal(new WsSMOCh.ConnectionProperties { Instance = "SQLST" }.GetHashCode(), new WsSMOCh.ConnectionProperties { Instance = "sqlst" }.GetHashCode());
            Assert.Equal("Normal", Host.Run(checker, "sqlst", "app", "Status").ResultString);
            // Status flags are joined with ", ", and query names match in any case.
            Assert.Equal("Offline, AutoClosed", Host.Run(checker, "sqlst", "old", "status").ResultString);
            var solo = Host.Run(checker, "sqlst", "solo", "STATUS");
            Assert.True(solo.Success);
            Assert.Equal("solo", solo.DBName);
            // Single user access is appended to the database status.
            Assert.Equal("Normal, Single", solo.ResultString);
            var missing = Host.Run(checker, "sqlst", "gone", "Status");
            Assert.False(missing.Success);
            Assert.Equal("Database gone was not found", missing.ErrorMessage);
            checker.StopWork();
        }

        [Fact]
        public void SqlLoginIsChecked()
        {
            // The instance accepts login mon only with password pw; the failed run's message names
            // the instance.
            SqlInstances.Add("sqllg").AddLogin("mon", "pw").AddDatabase("app");
            var good = Checker("sqllg", "mon", "pw");
            Assert.Equal("Normal", Host.Run(good, "sqllg", "app", "Status").ResultString);
            var wrong = Checker("sqllg", "mon", "nope");
            var failed = Host.Run(wrong, "sqllg", "app", "Status");
            Assert.False(failed.Success);
            Assert.Contains("sqllg", failed.ErrorMessage);
            good.StopWork();
            wrong.StopWork();
        }

        [Fact]
        public void SqlResults()
        {
            SqlInstances.Add("sqlrs").AddDatabase("app");
            var checker = Checker("sqlrs");
            Assert.Equal("Unknown query", Host.Run(checker, "sqlrs", "app", "Size").ErrorMessage);
            Assert.Equal("No connection for other found", Host.Run(checker, "other", "app", "Status").ErrorMessage);
            // Both failed results are kept and counted until ClearResults.
            Assert.Equal(2, checker.GetResultsCount());
            checker.ClearResults();
            Assert.Equal(0, checker.GetResultsCount());
            checker.StopWork();
            // PostQuery throws once StopWork has run.
            Assert.ThrowsAny<InvalidOperationException>(() => checker.PostQuery("sqlrs", "app", "Status", 5));
        }

        [Fact]
        public void IdleConnectionIsDropped()
        {
            SqlInstances.Add("sqlit").AddDatabase("app");
            var checker = Checker("sqlit");
            // After 2.5 idle seconds against a 1-second timeout the connection is dropped, and the
            // next query finds no connection.
            checker.InactivityTimeout = 1;
            Assert.True(Host.Run(checker, "sqlit", "app", "Status").Success);
            Thread.Sleep(2500);
            Assert.Equal("No connection for sqlit found", Host.Run(checker, "sqlit", "app", "Status").ErrorMessage);
            checker.StopWork();
        }
    }
}
