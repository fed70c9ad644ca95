using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PelviBex.Mes;
using PelviBex.Mes.Request.Result;
using PelviBex.Mes.Response.Entity;
using Xunit;

namespace DalriRex.Tests
{
    public class MesServerFixture : IDisposable
    {
        private readonly MesServer.MesServer server;

        public MesServerFixture()
        {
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
            StationInfo[] stations = mes.GetStationsByResourceId(resources[0].Id, processes[1].ProcessId);
            Assert.Equal(new[] { "中试_调Q_FQC" }, stations.Select(s => s.Name));
        }

        [Fact]
        public void WrongPasswordOrNoTicketIsRefused()
        {
            MesService mes = new MesService();
            Assert.Null(mes.LoginMes("op01", "wrong"));
            Assert.Null(mes.GetResourcesByUserId("U001"));
            Assert.Null(mes.GetTestDetail("U001", Code, "中试_调Q_新机测试"));
        }

        [Fact]
        public void CodeIsValidatedTestedUploadedAndQueried()
        {
            LoginInfo login;
            MesService mes = LoggedIn(out login);
            TestCodeInfo code = mes.TestCodeValidate(login.UserId, Code, "R01", "P01", "S01");
            Assert.Equal("TQ30W", code.ProductModel);
            List<TestItemInfo> items = mes.GetQcTestListByProduct("调Q新机测试", code.ItemId).ToList();
            Assert.Equal(new[] { "PW", "PWD" }, items.Select(i => i.Code));
            TestDefectInfo[] defects = mes.GetQcTestDefectByTechProcess("调Q新机测试");
            Assert.Equal(2, defects.Length);

            items[0].CheckValue = "30.5";
            items[0].Result = 1;
            items[1].CheckValue = "140";
            items[1].Result = 0;
            List<DefectRequest> found = new List<DefectRequest>
            {
                new DefectRequest { DefectId = defects[1].Id, DefectDescription = defects[1].Description, Qty = "1" }
            };
            Assert.True(mes.UpdateLogAndMoveProcess(login.UserId, Code, "R01", "P01", "S01", items, found));
            Assert.False(mes.UpdateLogAndMoveProcess(login.UserId, "NO-SUCH-CODE", "R01", "P01", "S01", items, found));

            ResultItem[] results = mes.GetTestDetail(login.UserId, Code, "中试_调Q_新机测试");
            Assert.Equal(new[] { "PW", "PWD" }, results.Select(r => r.Item));
            Assert.Equal(new[] { "30.5", "140" }, results.Select(r => r.CheckValue));
            Assert.Equal(new[] { "合格", "不合格" }, results.Select(r => r.Result));
            Assert.Empty(mes.GetTestDetail(login.UserId, Code, "中试_调Q_FQC"));
        }
    }
}
