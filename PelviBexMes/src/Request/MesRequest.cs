/*
 * Defines the objects that MesService serializes into request bodies: a BaseRequest envelope
 * holding positional ParameterInfo entries, and the payload types placed in those entries' Value.
 * CurrentCollectData turns the bound TestItemInfo list and the defect list into the arrays sent
 * when a tested part is saved. CodeID and CodeType describe the workstation and the scanned code.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PelviBex.Mes.Request
{
    #region 请求ModelMes

    /// <summary>
    /// 基础请求参数
    /// </summary>
    public class BaseRequest
    {
        /// <summary>
        /// Order matters: MesService fills the entries by index, and they are sent as a JSON array
        /// in that order.
        /// </summary>
        public ParameterInfo[] Parameters;
        public Context Context;
        /// <summary>
        /// Method and ApiType together name the remote action, for example GetByCode on
        /// UserController.
        /// </summary>
        public string Method;
        public string ApiType;
    }

    /// <summary>
    /// 基础参数
    /// </summary>
    public class ParameterInfo
    {
        /// <summary>
        /// Declared as object so that an entry can hold a plain string or a nested object such as
        /// CodeID or CurrentCollectData; Type may be null or empty.
        /// </summary>
        public object Value;
        public string Type;
    }

    #endregion

    namespace Result
    {
        public class CurrentCollectData
        {
            public string State;
            public string Result;
            public DefectRequest[] Defects;
            public string Remark;
            public string[] Attachments;
            public TestInfo[] Tests;

            /// <summary>
            /// Builds the save payload from two lists. A null list throws on Count, and empty lists
            /// give zero-length arrays. State "0" and Result "1" are fixed, and Remark and
            /// Attachments go out empty whatever the tests show.
            /// </summary>
            public CurrentCollectData(List<Response.Entity.TestItemInfo> testResultList, List<DefectRequest> defectList)
            {
                State = "0";
                Result = "1";
                Defects = new DefectRequest[defectList.Count];
                Remark = "";
                Attachments = new string[0];
                Tests = new TestInfo[testResultList.Count];
                for (int i = 0; i < testResultList.Count; i++)
                {
                    Tests[i] = new TestInfo();
                    // The item key comes from the source's Code, not from its Item property.
                    Tests[i].Item = testResultList[i].Code;
                    // Only 1 maps to 合格; 0 or any other value becomes 不合格, so an item whose Result
                    // was never set (default 0) is sent as failed.
                    Tests[i].Result = testResultList[i].Result == 1 ? "合格" : "不合格";
                    Tests[i].Description = testResultList[i].Description;
                    Tests[i].Seq = testResultList[i].Seq;
                    Tests[i].TestMethod = testResultList[i].TestMethod;
                    Tests[i].Standard = testResultList[i].Standard;
                    Tests[i].TestTool = testResultList[i].TestTool;
                    Tests[i].TestLow = testResultList[i].TestLow;
                    Tests[i].Remark = testResultList[i].Remark;
                    Tests[i].CheckValue = testResultList[i].CheckValue;
                    // These three are not taken from the source item: CheckValueAll is null, and
                    // ProductModel and Unit are empty even though TestItemInfo has a
                    // TestValueUnit.
                    Tests[i].CheckValueAll = null;
                    Tests[i].ProductModel = string.Empty;
                    Tests[i].Unit = string.Empty;
                }
                for (int i = 0; i < defectList.Count; i++)
                {
                    // Each defect is copied into a new object with only DefectId,
                    // DefectDescription and Qty, so Location and Remark stay null in what is sent.
                    DefectRequest defect = new DefectRequest();
                    defect.DefectId = defectList[i].DefectId;
                    defect.DefectDescription = defectList[i].DefectDescription;
                    defect.Qty = defectList[i].Qty;
                    Defects[i] = defect;
                }
            }
        }

        public class CurrentWorkcell
        {

        }

        /// <summary>
        /// 缺陷
        /// </summary>
        public class DefectRequest
        {
            public string Location { get; set; }
            public string DefectId { get; set; }
            public string DefectDescription { get; set; }
            public string Remark { get; set; }
            /// <summary>
            /// The quantity travels as a string.
            /// </summary>
            public string Qty { get; set; }
        }

        /// <summary>
        /// 测试项
        /// </summary>
        public class TestInfo
        {
            /// <summary>
            /// 测试项编号
            /// </summary>
            public string Item;
            /// <summary>
            /// 测试结果
            /// </summary>
            public string Result;
            /// <summary>
            /// 测试项描述"
            /// </summary>
            public string Description;
            /// <summary>
            /// 顺序
            /// </summary>
            public string Seq;
            /// <summary>
            /// 测试方法
            /// </summary>
            public string TestMethod;
            /// <summary>
            /// 测试标准
            /// </summary>
            public string Standard;
            /// <summary>
            /// 测试工具
            /// </summary>
            public string TestTool;
            /// <summary>
            /// 测试下限
            /// </summary>
            public string TestLow;
            /// <summary>
            /// 备注
            /// </summary>
            public string Remark;
            /// <summary>
            /// 测试值
            /// </summary>
            public string CheckValue;
            /// <summary>
            /// 关键参数历史数据
            /// </summary>
            public string CheckValueAll;
            /// <summary>
            /// CurrentCollectData sets these two to empty strings, unlike CheckValueAll, which it
            /// sets to null.
            /// </summary>
            public string ProductModel;
            public string Unit;
        }
    }

    namespace Parameters
    {
        /// <summary>
        /// 条码
        /// </summary>
        public class CodeID
        {
            public string ResourceId;
            public string ProcessId;
            public string UserId;
            public string StationId;
            public string EquipmentId;

            /// <summary>
            /// Describes the workstation in both TestCodeValidate and UpdateLogAndMoveProcess,
            /// which pass the same argument order with "0.0" as equipmentId.
            /// </summary>
            public CodeID(string resourceId, string processId, string userId, string stationId, string equipmentId)
            {
                this.ResourceId = resourceId;
                this.ProcessId = processId;
                this.UserId = userId;
                this.StationId = stationId;
                this.EquipmentId = equipmentId;
            }
        }

        /// <summary>
        /// 条码
        /// </summary>
        public class CodeType
        {
            public string Code;
            public string Type;

            /// <summary>
            /// Type is fixed at "1" for every code; only the code text varies.
            /// </summary>
            public CodeType(string code)
            {
                Code = code;
                this.Type = "1";
            }
        }
    }
}
