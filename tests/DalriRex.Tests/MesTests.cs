/*
 * Runs the MES client against a local MES server and checks several things: login, lookups of a
 * user's resources, processes and stations, code validation, and uploading and querying test
 * results. It also checks the verdicts of the station view model. MesServerFixture starts the
 * server once for the class and stops it after the last test, so all tests share the data loaded
 * from mes-data.json. Tests that need a login go through LoggedIn first, and calls made before any
 * login return null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using JalveMex.ViewModel;
using PelviBex.Mes;
using PelviBex.Mes.Request.Result;
using PelviBex.Mes.Response.Entity;
using RestSharp;
using Xunit;

namespace DalriRex.Tests
{
    /// <summary>
    /// Through IClassFixture, xUnit builds one instance before the first MesTests test and disposes
    /// it after the last, so the server outlives each single test.
    /// </summary>
    public class MesServerFixture : IDisposable
    {
        private readonly MesServer.MesServer server;

        public MesServerFixture()
        {
            // The data file is looked up beside the test assembly, so it has to be present in the
            // output folder.
            server = new MesServer.MesServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mes-data.json"));
            server.Start("http://127.0.0.1:18805/");
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    public class MesTests : IClassFixture<MesServerFixture>
    {
        private const string Code = "TQ30W20240001";

        /// <summary>
        /// Logs in as op01 and fails the calling test at once on a null login, so later asserts
        /// never run against a service without a ticket.
        /// </summary>
        private static MesService LoggedIn(out LoginInfo login)
        {
            MesService mes = new MesService();
            login = mes.LoginMes("op01", "123456");
            Assert.NotNull(login);
            return mes;
        }

        [Fact]
        public void LoginThenTheUsersResourcesProcessesAndStations()
        {
            LoginInfo login;
            MesService mes = LoggedIn(out login);
            Assert.Equal("U001", login.UserId);
            Assert.Equal("测试员一", mes.GetByCode("op01").Name);
            ResourceInfo[] resources = mes.GetResourcesByUserId(login.UserId);
            Assert.Equal(new[] { "R01" }, resources.Select(r => r.Id));
            ProcessInfo[] processes = mes.GetProcessByUserIdAndType(login.UserId);
            Assert.Equal(new[] { "调Q新机测试", "调Q终检" }, processes.Select(p => p.ProcessName));
            // Stations are looked up by both resource and process: the second process of the list
            // above yields the single FQC station.
            StationInfo[] stations = mes.GetStationsByResourceId(resources[0].Id, processes[1].ProcessId);
            Assert.Equal(new[] { "中试_调Q_FQC" }, stations.Select(s => s.Name));
        }

        [Fact]
        public void WrongPasswordOrNoTicketIsRefused()
        {
            MesService mes = new MesService();
            // A refused login gives null rather than an exception; the same service, never logged
            // in, then gets null from each call below that needs a ticket.
            Assert.Null(mes.LoginMes("op01", "wrong"));
            Assert.Null(mes.GetResourcesByUserId("U001"));
            Assert.Null(mes.GetTestDetail("U001", Code, "中试_调Q_新机测试"));

            // A server that does not answer gives no list either.
            typeof(MesService).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance)
                .SetValue(mes, new RestClient("http://127.0.0.1:" + ModbusTests.FreePort() + "/"));
            Assert.Null(mes.GetResourcesByUserId("U001"));
        }

        [Fact]
        public void CodeIsValidatedTestedUploadedAndQueried()
        {
            LoginInfo login;
            MesService mes = LoggedIn(out login);
            // Validation takes the user, code, resource, process and station ids and returns the
            // product model and the item id used next to fetch the test list.
            TestCodeInfo code = mes.TestCodeValidate(login.UserId, Code, "R01", "P01", "S01");
            Assert.Equal("TQ30W", code.ProductModel);
            List<TestItemInfo> items = mes.GetQcTestListByProduct("调Q新机测试", code.ItemId).Take(2).ToList();
            Assert.Equal(new[] { "FMIN", "P18" }, items.Select(i => i.Code));
            TestDefectInfo[] defects = mes.GetQcTestDefectByTechProcess("调Q新机测试");
            Assert.Equal(2, defects.Length);

            // Result 1 marks a pass and 0 a fail; the upload sends one of each together with one
            // defect.
            items[0].CheckValue = "30.5";
            items[0].Result = 1;
            items[1].CheckValue = "140";
            items[1].Result = 0;
            List<DefectRequest> found = new List<DefectRequest>
            {
                new DefectRequest { DefectId = defects[1].Id, DefectDescription = defects[1].Description, Qty = "1" }
            };
            Assert.True(mes.UpdateLogAndMoveProcess(login.UserId, Code, "R01", "P01", "S01", items, found));
            // An unknown code makes the upload return false rather than throw.
            Assert.False(mes.UpdateLogAndMoveProcess(login.UserId, "NO-SUCH-CODE", "R01", "P01", "S01", items, found));

            ResultItem[] results = mes.GetTestDetail(login.UserId, Code, "中试_调Q_新机测试");
            Assert.Equal(new[] { "FMIN", "P18" }, results.Select(r => r.Item));
            Assert.Equal(new[] { "30.5", "140" }, results.Select(r => r.CheckValue));
            // The query turns Result 1 and 0 into the two text verdicts, in the order the items
            // were uploaded.
            Assert.Equal(new[] { "合格", "不合格" }, results.Select(r => r.Result));
            // A process with no uploaded results gives an empty array, unlike the null from a call
            // made without a login.
            Assert.Empty(mes.GetTestDetail(login.UserId, Code, "中试_调Q_FQC"));
        }

        [Fact]
        public void StationGetsTheNewMachineListItMeasuresAndJudgesItAgainstBothLimits()
        {
            MesService mes = MesService.GetInstance();
            LoginInfo login = mes.LoginMes("op01", "123456");
            TQAutomationMesViewModel station = new TQAutomationMesViewModel();
            // The user's processes are copied into the view model's list before it is asked for
            // the test list.
            foreach (ProcessInfo process in mes.GetProcessByUserIdAndType(login.UserId))
            {
                station.ProcessList.Add(process);
            }
            TestCodeInfo code = mes.TestCodeValidate(login.UserId, Code, "R01", "P01", "S01");
            station.GetQcTestListByProduct(code.ItemId);

            // The new-machine calculation needs 16 rows; the run knows these keys, and the rows it
            // derives (6, 12 to 15) have none.
            List<TestItemInfo> items = station.TestItemList.ToList();
            Assert.True(items.Count >= 31);
            string[] keys =
            {
                "P_P18_0%_1K", "P_FLP_0%_1K", "P_SLP_10%_1K", "P_SLP_30%_1K", "P_SLP_50%_1K", "P_SLP_100%_1K", "Beam Size",
                "PW_0%_1K", "PW_30%_1K", "PW_50%_1K", "PW_100%_1K", "PRT", "F_Min", "F_Max", "I_FLC_0%_1K", "I_SLC_100%_1K"
            };
            Assert.All(items.Where((item, i) => i != 6 && (i < 12 || i > 15)), item => Assert.Contains(item.Standard, keys));
            Assert.All(new[] { 6, 12, 13, 14, 15 }, i => Assert.Equal("", items[i].Standard));

            // Every value on a limit passes; 100% power above its upper limit fails. The derived rows
            // of the new-machine station read the TQ view model, a WPF resource that does not run
            // here, so a station without derived rows runs the same verdict loop.
            foreach (TestItemInfo item in items)
            {
                // Each row's check value is its low limit, else its high limit, else "1" for a row
                // with neither; a row with both limits is therefore judged on its lower one.
                item.CheckValue = item.TestLow != "" ? item.TestLow : item.TestHigh != "" ? item.TestHigh : "1";
            }
            station.StationsList.Add(new StationInfo { Name = "中试_调Q_复测" });
            station.StationsSelectIndex = 0;
            station.ExecuteCalc();
            Assert.All(items, item => Assert.Equal(1, item.Result));
            // Calculating again judges again.
            items[5].CheckValue = "33.5";
            station.ExecuteCalc();
            // Only row 5 turns to 0 while every other row keeps its pass, so each row is judged on
            // its own value.
            Assert.Equal(0, items[5].Result);
            Assert.All(items.Where((item, i) => i != 5), item => Assert.Equal(1, item.Result));
        }
    }
}
