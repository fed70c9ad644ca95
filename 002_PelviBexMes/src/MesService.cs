using PelviBex.Mes.Request;
using PelviBex.Mes.Request.Parameters;
using PelviBex.Mes.Request.Result;
using PelviBex.Mes.Response;
using PelviBex.Mes.Response.Entity;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;

namespace PelviBex.Mes
{
    /// <summary>
    /// Mes Service
    /// </summary>
    public class MesService
    {
        /// <summary>
        /// 单例
        /// </summary>
        public static MesService _instance;

        private Context context;
        private RestClient client;

        public MesService()
        {
            context = new Context();
            // The URL comes from the config of the program that loads this library (MesUrl).
            client = new RestClient(ConfigurationManager.AppSettings["MesUrl"] ?? "http://mes-server.example:805/Server.svc/api//invoke");
        }

        public static MesService GetInstance()
        {
            if (_instance == null)
            {
                _instance = new MesService();
            }
            return _instance;
        }

        /// <summary>
        /// 登录Mes
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public LoginInfo LoginMes(string userName, string password)
        {

            try
            {
                BaseRequest artt = new BaseRequest();
                artt.Context = new Context();//空明文
                artt.Parameters = new ParameterInfo[2] { new ParameterInfo(), new ParameterInfo() };
                artt.Parameters[0].Type = "userName";
                artt.Parameters[0].Value = userName;
                artt.Parameters[1].Type = "pwd";
                artt.Parameters[1].Value = password;
                artt.Method = "Login";
                artt.ApiType = "LoginController";

                RestRequest request = new RestRequest(Method.POST);
                request.AddJsonBody(artt);
                IRestResponse response = client.Execute(request);
                var dynamicObject = JsonConvert.DeserializeObject<BaseResponse<LoginInfo>>(response.Content);

                //保存访问参数
                context.Ticket = dynamicObject.Context.Ticket;
                context.InvOrgId = dynamicObject.Context.InvOrgId;
                return dynamicObject.Result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 根据工号获取人员信息
        /// </summary>
        /// <param name="userName"></param>
        /// <returns></returns>
        public UserInfo GetByCode(string userName)
        {
            BaseRequest artt = new BaseRequest();
            artt.Context = context;
            artt.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            artt.Parameters[0].Type = "userName";
            artt.Parameters[0].Value = userName;
            artt.Method = "GetByCode";
            artt.ApiType = "UserController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(artt);
            IRestResponse response = client.Execute(request);

            var dynamicObject = JsonConvert.DeserializeObject<BaseResponse<UserInfo>>(response.Content);
            return dynamicObject == null ? null : dynamicObject.Result;
        }

        /// <summary>
        /// 获取机台工位
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public ResourceInfo[] GetResourcesByUserId(string userId)
        {
            BaseRequest artt = new BaseRequest();
            artt.Context = context;
            artt.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            artt.Parameters[0].Type = "userId";
            artt.Parameters[0].Value = userId;
            artt.Method = "GetResourcesByUserId";
            artt.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(artt);
            IRestResponse response = client.Execute(request);

            var dynamicObject = JsonConvert.DeserializeObject<BaseArryResponse<ResourceInfo>>(response.Content);
            return dynamicObject == null ? null : dynamicObject.Result;
        }

        /// <summary>
        /// 获取调机工序列表
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public ProcessInfo[] GetProcessByUserIdAndType(string userId)
        {
            BaseRequest artt = new BaseRequest();
            artt.Context = context;
            artt.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            artt.Parameters[0].Type = "userId";
            artt.Parameters[0].Value = userId;
            artt.Method = "GetProcessByUserIdAndType";
            artt.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(artt);
            IRestResponse response = client.Execute(request);

            var dynamicObject = JsonConvert.DeserializeObject<BaseArryResponse<ProcessInfo>>(response.Content);
            return dynamicObject == null ? null : dynamicObject.Result;
        }

        /// <summary>
        /// 根据机台和工序获取工位
        /// </summary>
        /// <param name="reourceId"></param>
        /// <param name="processId"></param>
        /// <returns></returns>
        public StationInfo[] GetStationsByResourceId(string reourceId, string processId)
        {
            BaseRequest artt = new BaseRequest();
            artt.Context = context;
            artt.Parameters = new ParameterInfo[2]
            {
               new ParameterInfo(),
                new ParameterInfo()
            };
            artt.Parameters[0].Type = "reourceId";
            artt.Parameters[0].Value = reourceId;

            artt.Parameters[1].Type = "processId";
            artt.Parameters[1].Value = processId;

            artt.Method = "GetStationsByResourceId";
            artt.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(artt);
            IRestResponse response = client.Execute(request);

            var dynamicObject = JsonConvert.DeserializeObject<BaseArryResponse<StationInfo>>(response.Content);
            return dynamicObject == null ? null : dynamicObject.Result;
        }

        /// <summary>
        /// 扫码后获取工单信息
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="code"></param>
        /// <param name="resourceId"></param>
        /// <param name="processId"></param>
        /// <param name="stationId"></param>
        /// <returns></returns>
        public TestCodeInfo TestCodeValidate(string userId, string code, string resourceId, string processId, string stationId)
        {
            BaseRequest artt = new BaseRequest();
            artt.Context = context;
            artt.Parameters = new ParameterInfo[2]
            {
                new ParameterInfo()
                {
                    Type="1",
                    Value=new CodeType(code)
                },
                new ParameterInfo()
                {
                    Type = null,
                    Value=new CodeID(resourceId,processId,userId,stationId,"0.0")
                }
            };
            artt.Method = "TestValidate";
            artt.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(artt);
            IRestResponse response = client.Execute(request);

            var dynamicObject = JsonConvert.DeserializeObject<BaseResponse<TestCodeInfo>>(response.Content);
            // No answer, or an empty one, fails as a refusal does, with the transport's error.
            if (dynamicObject == null || !dynamicObject.Success)
            {
                MessageBox.Show(dynamicObject == null ? response.ErrorMessage : dynamicObject.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            return dynamicObject.Result;
        }

        /// <summary>
        /// 根据工序、产品ID获取检验清单
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        public TestItemInfo[] GetQcTestListByProduct(string processName, string productId)
        {
            BaseRequest artt = new BaseRequest();
            artt.Context = context;
            //工序名称要和MES的保持一致
            artt.Parameters = new ParameterInfo[3] { new ParameterInfo(), new ParameterInfo(), new ParameterInfo() };
            artt.Parameters[0].Type = "qcType";
            artt.Parameters[0].Value = processName;
            artt.Parameters[1].Type = "productId";
            artt.Parameters[1].Value = productId;
            artt.Parameters[2].Type = "";
            artt.Parameters[2].Value = "model";
            artt.Method = "GetQcTestListByProduct";
            artt.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(artt);
            IRestResponse response = client.Execute(request);

            var dynamicObject = JsonConvert.DeserializeObject<BaseArryResponse<TestItemInfo>>(response.Content);
            return dynamicObject == null ? null : dynamicObject.Result;
        }

        /// <summary>
        /// 获取工序缺陷代码
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public TestDefectInfo[] GetQcTestDefectByTechProcess(string processName)
        {
            BaseRequest artt = new BaseRequest();
            artt.Context = context;
            //工序名称要和MES的保持一致
            artt.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            artt.Parameters[0].Type = "ProcessName";
            artt.Parameters[0].Value = processName;
            artt.Method = "GetQcTestDefectByTechProcess";
            artt.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(artt);
            IRestResponse response = client.Execute(request);

            var dynamicObject = JsonConvert.DeserializeObject<BaseArryResponse<TestDefectInfo>>(response.Content);
            return dynamicObject == null ? null : dynamicObject.Result;
        }

        /// <summary>
        /// 调机保存
        /// </summary>
        /// <param name="code"></param>
        /// <param name="resourceId"></param>
        /// <param name="processId"></param>
        /// <param name="userId"></param>
        /// <param name="stationId"></param>
        /// <param name="testResultList"></param>
        /// <param name="defectList"></param>
        /// <returns></returns>
        public bool UpdateLogAndMoveProcess(string userId, string code, string resourceId, string processId, string stationId,
            List<TestItemInfo> testResultList, List<DefectRequest> defectList)
        {
            try
            {
                BaseRequest artt = new BaseRequest();
                artt.Context = context;
                artt.Parameters = new ParameterInfo[3]
                {
               new ParameterInfo()
               {
                   Type="barcodeNo",
                   Value=code
               },
                new ParameterInfo()
                {
                    Type="productId",
                    Value=new CurrentCollectData(testResultList,defectList)
                },
                new ParameterInfo()
                {
                    Type="CurrentWorkcell",
                    Value=new CodeID(resourceId,processId,userId,stationId,"0.0")
                }
                };
                artt.Method = "UpdateLogAndMoveProcess";
                artt.ApiType = "AutoTestInterfaceController";

                RestRequest request = new RestRequest(Method.POST);
                request.AddJsonBody(artt);
                IRestResponse response = client.Execute(request);

                var dynamicObject = JsonConvert.DeserializeObject<BaseResponse<NullResponse>>(response.Content);
                if (dynamicObject != null && dynamicObject.Success)
                {
                    if (dynamicObject.Success)
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 获取过站明细
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="code"></param>
        /// <returns></returns>
        public ResultItem[] GetTestDetail(string userId, string code, string testItem)
        {
            try
            {
                BaseRequest artt = new BaseRequest();
                artt.Context = context;
                artt.Parameters = new ParameterInfo[2] { new ParameterInfo(), new ParameterInfo() };
                artt.Parameters[0].Value = code;
                artt.Parameters[1].Value = testItem;
                artt.Method = "GetTestDetail";
                artt.ApiType = "InfoExchangeContorller";

                RestRequest request = new RestRequest(Method.POST);
                request.AddJsonBody(artt);
                IRestResponse response = client.Execute(request);

                var dynamicObject = JsonConvert.DeserializeObject<BaseArryResponse<ResultItem>>(response.Content);
                if (dynamicObject != null && dynamicObject.Success)
                {
                    if (dynamicObject.Success)
                    {
                        return dynamicObject.Result;
                    }
                    return null;
                }
                return null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class Context
    {
        public string Ticket;
        public string InvOrgId;
    }
}
