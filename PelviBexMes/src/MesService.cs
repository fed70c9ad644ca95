/*
 * Sends every MES call as a JSON POST to one endpoint, with the remote controller and action named
 * inside the body rather than in the URL. Each public method fills a BaseRequest with positional
 * ParameterInfo entries and posts it through the shared RestClient. It then reads the answer with
 * Newtonsoft.Json into a BaseResponse or a BaseArryResponse. LoginMes must run first on the same
 * instance: it copies the ticket and organisation id from the login answer into the context field,
 * and each later request carries that same Context object. GetInstance hands out one shared
 * instance, so that login state reaches every caller that goes through it.
 */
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

        /// <summary>
        /// Session state referenced by every request except login. LoginMes writes into this same
        /// object instead of replacing it, so Ticket and InvOrgId stay null until a login answer
        /// fills them.
        /// </summary>
        private Context context;
        /// <summary>
        /// One client for the whole instance; every call posts to its base URL with no extra
        /// resource path.
        /// </summary>
        private RestClient client;

        /// <summary>
        /// The endpoint is read once here, so a change to MesUrl in the config reaches only
        /// instances created afterwards; when the key is absent, the built-in fallback is used.
        /// </summary>
        public MesService()
        {
            context = new Context();
            // The URL comes from the config of the program that loads this library (MesUrl).
            client = new RestClient(ConfigurationManager.AppSettings["MesUrl"] ?? "http://mes-server.example:805/Server.svc/api//invoke");
        }

        /// <summary>
        /// Creates the instance on the first call and returns that same one afterwards, so its
        /// context and login ticket are shared by all callers of this method; code that calls new
        /// MesService() gets its own empty context instead.
        /// </summary>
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

            // Any exception ends in a null return, including the one thrown when an empty body
            // deserializes to null and the Context lookup below runs. A failure before the two
            // assignments leaves the stored context unchanged.
            try
            {
                BaseRequest baseRequest = new BaseRequest();
                // Login sends a fresh Context rather than the stored one, so a ticket from an
                // earlier login is not sent with it.
                baseRequest.Context = new Context();//空明文
                // The server tells the entries apart by their Type names, userName and pwd here.
                baseRequest.Parameters = new ParameterInfo[2] { new ParameterInfo(), new ParameterInfo() };
                baseRequest.Parameters[0].Type = "userName";
                baseRequest.Parameters[0].Value = userName;
                baseRequest.Parameters[1].Type = "pwd";
                baseRequest.Parameters[1].Value = password;
                baseRequest.Method = "Login";
                baseRequest.ApiType = "LoginController";

                RestRequest request = new RestRequest(Method.POST);
                request.AddJsonBody(baseRequest);
                IRestResponse response = client.Execute(request);
                var baseResponse = JsonConvert.DeserializeObject<BaseResponse<LoginInfo>>(response.Content);

                //保存访问参数
                context.Ticket = baseResponse.Context.Ticket;
                // Both values come from the response Context, not from LoginInfo, and are what
                // every later request sends; if the server leaves them out, they become null.
                context.InvOrgId = baseResponse.Context.InvOrgId;
                // Success is not checked, so the caller gets whatever LoginInfo the server sent,
                // even on a refusal.
                return baseResponse.Result;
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
            // There is no exception handling here: a body that is not valid JSON makes
            // DeserializeObject throw to the caller, while an empty body deserializes to null and
            // gives a null result.
            BaseRequest baseRequest = new BaseRequest();
            // Carries the ticket stored by LoginMes; before a successful login it goes out with
            // null values.
            baseRequest.Context = context;
            baseRequest.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            baseRequest.Parameters[0].Type = "userName";
            baseRequest.Parameters[0].Value = userName;
            baseRequest.Method = "GetByCode";
            baseRequest.ApiType = "UserController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(baseRequest);
            IRestResponse response = client.Execute(request);

            var baseResponse = JsonConvert.DeserializeObject<BaseResponse<UserInfo>>(response.Content);
            // Success is not consulted, so a refused call returns whatever Result the server put
            // in the body.
            return baseResponse == null ? null : baseResponse.Result;
        }

        /// <summary>
        /// 获取机台工位
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public ResourceInfo[] GetResourcesByUserId(string userId)
        {
            // Same request pattern as GetByCode, but the answer is read as a BaseArryResponse, so
            // Result is an array; null covers both a missing body and a missing Result.
            BaseRequest baseRequest = new BaseRequest();
            baseRequest.Context = context;
            baseRequest.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            baseRequest.Parameters[0].Type = "userId";
            baseRequest.Parameters[0].Value = userId;
            baseRequest.Method = "GetResourcesByUserId";
            // The AutoTestInterfaceController actions are reached only through ApiType and Method;
            // the URL stays the same for all of them.
            baseRequest.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(baseRequest);
            IRestResponse response = client.Execute(request);

            var baseResponse = JsonConvert.DeserializeObject<BaseArryResponse<ResourceInfo>>(response.Content);
            return baseResponse == null ? null : baseResponse.Result;
        }

        /// <summary>
        /// 获取调机工序列表
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public ProcessInfo[] GetProcessByUserIdAndType(string userId)
        {
            // Only the user id is sent, under the Type userId; no second parameter is added.
            BaseRequest baseRequest = new BaseRequest();
            baseRequest.Context = context;
            baseRequest.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            baseRequest.Parameters[0].Type = "userId";
            baseRequest.Parameters[0].Value = userId;
            baseRequest.Method = "GetProcessByUserIdAndType";
            baseRequest.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(baseRequest);
            IRestResponse response = client.Execute(request);

            var baseResponse = JsonConvert.DeserializeObject<BaseArryResponse<ProcessInfo>>(response.Content);
            return baseResponse == null ? null : baseResponse.Result;
        }

        /// <summary>
        /// 根据机台和工序获取工位
        /// </summary>
        /// <param name="reourceId"></param>
        /// <param name="processId"></param>
        /// <returns></returns>
        public StationInfo[] GetStationsByResourceId(string reourceId, string processId)
        {
            BaseRequest baseRequest = new BaseRequest();
            baseRequest.Context = context;
            baseRequest.Parameters = new ParameterInfo[2]
            {
               new ParameterInfo(),
                new ParameterInfo()
            };
            // The Type string goes out exactly as written, reourceId, so renaming it changes what
            // the server receives; processId follows in second place.
            baseRequest.Parameters[0].Type = "reourceId";
            baseRequest.Parameters[0].Value = reourceId;

            baseRequest.Parameters[1].Type = "processId";
            baseRequest.Parameters[1].Value = processId;

            baseRequest.Method = "GetStationsByResourceId";
            baseRequest.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(baseRequest);
            IRestResponse response = client.Execute(request);

            var baseResponse = JsonConvert.DeserializeObject<BaseArryResponse<StationInfo>>(response.Content);
            return baseResponse == null ? null : baseResponse.Result;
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
            // Both entries carry objects rather than strings, so their fields become nested JSON
            // objects in the body: first the scanned code with its type, then the workstation
            // described by CodeID.
            BaseRequest baseRequest = new BaseRequest();
            baseRequest.Context = context;
            baseRequest.Parameters = new ParameterInfo[2]
            {
                new ParameterInfo()
                {
                    // The outer Type "1" matches the Type that CodeType sets on the inner object,
                    // while the second entry has no Type at all.
                    Type="1",
                    Value=new CodeType(code)
                },
                new ParameterInfo()
                {
                    Type = null,
                    Value=new CodeID(resourceId,processId,userId,stationId,"0.0")
                }
            };
            baseRequest.Method = "TestValidate";
            baseRequest.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(baseRequest);
            IRestResponse response = client.Execute(request);

            var baseResponse = JsonConvert.DeserializeObject<BaseResponse<TestCodeInfo>>(response.Content);
            // No answer, or an empty one, fails as a refusal does, with the transport's error.
            if (baseResponse == null || !baseResponse.Success)
            {
                // The modal MessageBox is shown from inside the service, so the method blocks
                // until the operator closes it. For example, Success false with Message "bad code"
                // shows that text and then returns null.
                MessageBox.Show(baseResponse == null ? response.ErrorMessage : baseResponse.Message, "提示", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return null;
            }
            return baseResponse.Result;
        }

        /// <summary>
        /// 根据工序、产品ID获取检验清单
        /// </summary>
        /// <param name="processName"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        public TestItemInfo[] GetQcTestListByProduct(string processName, string productId)
        {
            BaseRequest baseRequest = new BaseRequest();
            baseRequest.Context = context;
            //工序名称要和MES的保持一致
            baseRequest.Parameters = new ParameterInfo[3] { new ParameterInfo(), new ParameterInfo(), new ParameterInfo() };
            baseRequest.Parameters[0].Type = "qcType";
            baseRequest.Parameters[0].Value = processName;
            baseRequest.Parameters[1].Type = "productId";
            baseRequest.Parameters[1].Value = productId;
            // A third entry with an empty Type and the fixed value "model" is always sent after
            // qcType and productId.
            baseRequest.Parameters[2].Type = "";
            baseRequest.Parameters[2].Value = "model";
            baseRequest.Method = "GetQcTestListByProduct";
            baseRequest.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(baseRequest);
            IRestResponse response = client.Execute(request);

            // Only a null response object is handled here; as in the other lookups, Success is not
            // checked.
            var baseResponse = JsonConvert.DeserializeObject<BaseArryResponse<TestItemInfo>>(response.Content);
            return baseResponse == null ? null : baseResponse.Result;
        }

        /// <summary>
        /// 获取工序缺陷代码
        /// </summary>
        /// <param name="processName"></param>
        /// <returns></returns>
        public TestDefectInfo[] GetQcTestDefectByTechProcess(string processName)
        {
            BaseRequest baseRequest = new BaseRequest();
            baseRequest.Context = context;
            //工序名称要和MES的保持一致
            baseRequest.Parameters = new ParameterInfo[1] { new ParameterInfo() };
            // The Type is ProcessName with a capital P, unlike the camel-case names used
            // elsewhere, and it reaches the server as written.
            baseRequest.Parameters[0].Type = "ProcessName";
            baseRequest.Parameters[0].Value = processName;
            baseRequest.Method = "GetQcTestDefectByTechProcess";
            baseRequest.ApiType = "AutoTestInterfaceController";

            RestRequest request = new RestRequest(Method.POST);
            request.AddJsonBody(baseRequest);
            IRestResponse response = client.Execute(request);

            var baseResponse = JsonConvert.DeserializeObject<BaseArryResponse<TestDefectInfo>>(response.Content);
            return baseResponse == null ? null : baseResponse.Result;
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
            // Any exception while building or sending makes the method return false, the same as a
            // refusal. A null testResultList or defectList reaching the CurrentCollectData
            // constructor is one such case.
            try
            {
                BaseRequest baseRequest = new BaseRequest();
                baseRequest.Context = context;
                baseRequest.Parameters = new ParameterInfo[3]
                {
               new ParameterInfo()
               {
                   // The three entries go in this order: the barcode under barcodeNo, the
                   // collected tests and defects under the Type productId, and the CodeID
                   // workstation under CurrentWorkcell.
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
                baseRequest.Method = "UpdateLogAndMoveProcess";
                baseRequest.ApiType = "AutoTestInterfaceController";

                RestRequest request = new RestRequest(Method.POST);
                request.AddJsonBody(baseRequest);
                IRestResponse response = client.Execute(request);

                // NullResponse only gives the generic a type; Success is the one value read from
                // this answer.
                var baseResponse = JsonConvert.DeserializeObject<BaseResponse<NullResponse>>(response.Content);
                // The result is true only when a body arrives and its Success is true; a refusal's
                // Message is discarded.
                if (baseResponse != null && baseResponse.Success)
                {
                    if (baseResponse.Success)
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
                // The parameters are positional only, code first and testItem second; neither gets
                // a Type, so both serialize with a null Type.
                BaseRequest baseRequest = new BaseRequest();
                baseRequest.Context = context;
                baseRequest.Parameters = new ParameterInfo[2] { new ParameterInfo(), new ParameterInfo() };
                baseRequest.Parameters[0].Value = code;
                baseRequest.Parameters[1].Value = testItem;
                baseRequest.Method = "GetTestDetail";
                // This action is addressed on InfoExchangeContorller, spelled as written, not on
                // AutoTestInterfaceController.
                baseRequest.ApiType = "InfoExchangeContorller";

                RestRequest request = new RestRequest(Method.POST);
                request.AddJsonBody(baseRequest);
                IRestResponse response = client.Execute(request);

                var baseResponse = JsonConvert.DeserializeObject<BaseArryResponse<ResultItem>>(response.Content);
                // The array is returned only on Success. A refusal, a missing body and any
                // exception all give null, so callers cannot tell them apart.
                if (baseResponse != null && baseResponse.Success)
                {
                    if (baseResponse.Success)
                    {
                        return baseResponse.Result;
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

    /// <summary>
    /// Ticket and InvOrgId are filled by LoginMes from the login answer and sent back in the
    /// Context of every later request; the same type is read back in each response envelope.
    /// </summary>
    public class Context
    {
        public string Ticket;
        public string InvOrgId;
    }
}
