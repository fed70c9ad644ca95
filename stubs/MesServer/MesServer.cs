// Stand-in for the factory MES (a server), which cannot be had here.
// An HTTP server on 127.0.0.1 that takes the BaseRequest JSON MesService posts (ApiType, Method,
// Parameters, Context) and answers in the BaseResponse / BaseArryResponse forms, from the users,
// resources, processes, stations, codes, test items and defects in mes-data.json. Login issues a
// ticket that every later call must carry; uploaded results are kept in memory.
// Start: MesServer.exe [PREFIX] [DATA], default http://127.0.0.1:18805/ and mes-data.json beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MesServer
{
    public class MesServer
    {
        private readonly JObject data;

        private readonly Dictionary<string, JObject> tickets = new Dictionary<string, JObject>();

        /// <summary>
        /// Uploaded results by code and station id.
        /// </summary>
        private readonly Dictionary<string, JObject> uploads = new Dictionary<string, JObject>();

        private HttpListener listener;

        public MesServer(string dataFile)
        {
            data = JObject.Parse(File.ReadAllText(dataFile));
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:18805/";
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mes-data.json");
            new MesServer(dataFile).Start(prefix);
            Console.WriteLine("MES on {0}", prefix);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(string prefix)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    JObject reply;
                    try
                    {
                        lock (data)
                        {
                            reply = Invoke(JObject.Parse(body));
                        }
                    }
                    catch (Exception ex)
                    {
                        reply = Fail(ex.Message);
                    }
                    byte[] bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                    context.Response.ContentType = "application/json; charset=utf-8";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        private JObject Invoke(JObject request)
        {
            string method = (string)request["Method"];
            JArray parameters = (JArray)request["Parameters"] ?? new JArray();
            Func<int, JToken> value = i => parameters.Count > i ? parameters[i]["Value"] : null;
            if (method == "Login")
            {
                JObject user = Find("Users", "Code", (string)value(0));
                if (user == null || (string)user["Password"] != (string)value(1))
                {
                    return Fail("用户名或密码错误");
                }
                string ticket = Guid.NewGuid().ToString("N");
                tickets[ticket] = user;
                JObject reply = Ok(new JObject
                {
                    ["UserId"] = user["Id"], ["UserName"] = user["Code"], ["DisplayName"] = user["Name"], ["InvOrgId"] = user["InvOrgId"]
                });
                reply["Context"] = new JObject { ["Ticket"] = ticket, ["InvOrgId"] = user["InvOrgId"] };
                return reply;
            }

            JObject caller;
            string given = (string)request.SelectToken("Context.Ticket");
            if (given == null || !tickets.TryGetValue(given, out caller))
            {
                return Fail("票据无效，请重新登录");
            }
            switch (method)
            {
                case "GetByCode":
                    JObject user = Find("Users", "Code", (string)value(0));
                    return user == null ? Fail("无此人员") : Ok(Pick(user, "Id", "Code", "Name", "InvOrgId"));
                case "GetResourcesByUserId":
                    return Ok(Of(Find("Users", "Id", (string)value(0)), "Resources", "Resources", "Id"));
                case "GetProcessByUserIdAndType":
                    return Ok(Of(Find("Users", "Id", (string)value(0)), "Processes", "Processes", "ProcessId"));
                case "GetStationsByResourceId":
                    return Ok(Where("Stations", s => (string)s["ResourceId"] == (string)value(0) && (string)s["ProcessId"] == (string)value(1)));
                case "TestValidate":
                    JObject code = Find("Codes", "Code", (string)value(0)?["Code"]);
                    return code == null ? Fail("条码不存在：" + value(0)?["Code"]) : Ok(code);
                case "GetQcTestListByProduct":
                    return Ok(Where("TestItems", t => (string)t["QcType"] == (string)value(0) && (string)t["ProductId"] == (string)value(1)));
                case "GetQcTestDefectByTechProcess":
                    return Ok(Where("Defects", d => (string)d["ProcessName"] == (string)value(0)));
                case "UpdateLogAndMoveProcess":
                    string barcode = (string)value(0);
                    if (Find("Codes", "Code", barcode) == null)
                    {
                        return Fail("条码不存在：" + barcode);
                    }
                    uploads[barcode + "|" + value(2)?["StationId"]] = (JObject)value(1);
                    return Ok(new JObject());
                case "GetTestDetail":
                    JObject station = Find("Stations", "Name", (string)value(1));
                    JObject upload;
                    if (station == null || !uploads.TryGetValue(value(0) + "|" + station["Id"], out upload))
                    {
                        return Ok(new JArray());
                    }
                    return Ok(new JArray(((JArray)upload["Tests"]).Select(t => new JObject
                    {
                        ["Item"] = t["Item"], ["Result"] = t["Result"], ["CheckValue"] = t["CheckValue"], ["Description"] = t["Description"],
                        ["Seq"] = t["Seq"], ["Standard"] = t["Standard"], ["TestLow"] = t["TestLow"], ["TestMethod"] = t["TestMethod"],
                        ["TestTool"] = t["TestTool"], ["Remark"] = t["Remark"], ["ProcessId"] = station["ProcessId"]
                    })));
                default:
                    return Fail("未知方法：" + method);
            }
        }

        private JObject Find(string table, string key, string value)
        {
            return data[table].Children<JObject>().FirstOrDefault(row => (string)row[key] == value);
        }

        private JArray Where(string table, Func<JObject, bool> match)
        {
            return new JArray(data[table].Children<JObject>().Where(match));
        }

        private JArray Of(JObject user, string list, string table, string key)
        {
            IEnumerable<string> ids = user == null ? new string[0] : user[list].Values<string>();
            return Where(table, row => ids.Contains((string)row[key]));
        }

        private static JObject Pick(JObject row, params string[] keys)
        {
            return new JObject(keys.Select(k => new JProperty(k, row[k])));
        }

        private static JObject Ok(JToken result)
        {
            return new JObject { ["Success"] = true, ["Message"] = "", ["Result"] = result };
        }

        private static JObject Fail(string message)
        {
            return new JObject { ["Success"] = false, ["Message"] = message, ["Result"] = null };
        }
    }
}
