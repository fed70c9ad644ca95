/*
 * Holds the types that Newtonsoft.Json fills from MES answers: two envelopes, one for a single
 * Result and one for an array, plus the entity types used as their payloads. Both envelopes share
 * Success, Message and Context, and MesService reads Context only after login. Entity fields are
 * strings apart from a few ints, and a JSON value that cannot convert to its field makes
 * deserialization throw. ResultItem and TestItemInfo derive from MvvmLight's ViewModelBase so they
 * can be bound to views, and TestItemInfo raises change notifications for its unit, check value
 * and result.
 */
using GalaSoft.MvvmLight;
using Newtonsoft.Json;

namespace PelviBex.Mes.Response
{
    #region 返回ModelMes

    /// <summary>
    /// 单个返回值
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseResponse<T>
    {
        /// <summary>
        /// A missing Success key leaves false, so the methods that check it treat an answer without
        /// the flag as a refusal.
        /// </summary>
        public bool Success;
        public string Message;
        /// <summary>
        /// Reuses the request's Context type; LoginMes copies Ticket and InvOrgId out of it.
        /// </summary>
        public Context Context;
        /// <summary>
        /// Stays at its default, null for reference types, when the key is absent or null.
        /// </summary>
        public T Result;
    }

    /// <summary>
    /// 返回数组集合类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseArryResponse<T>
    {
        public bool Success;
        public string Message;
        public Context Context;
        /// <summary>
        /// Null rather than an empty array when the server sends no Result.
        /// </summary>
        public T[] Result;
    }

    #endregion
}

namespace PelviBex.Mes.Response.Entity
{
    #region 实体类

    /// <summary>
    /// 工序缺陷代码
    /// </summary>
    public class TestDefectInfo
    {
        /// <summary>
        /// Delivered as an array by GetQcTestDefectByTechProcess for one process name.
        /// </summary>
        public string Id { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string DefectLevel { get; set; }
        public string DefectCategory { get; set; }
        public string DefectCategoryId { get; set; }
    }

    /// <summary>
    /// Empty target for answers whose Result goes unused; Newtonsoft ignores JSON members with no
    /// matching field by default, so any object in Result reads into this.
    /// </summary>
    public class NullResponse
    {
    }

    /// <summary>
    /// 登录信息
    /// </summary>
    public class LoginInfo
    {
        /// <summary>
        /// Returned to the caller by LoginMes. This InvOrgId is separate from the Context.InvOrgId
        /// that the service stores and sends.
        /// </summary>
        public string UserId;
        public string UserName;
        public string DisplayName;
        public string InvOrgId;
        /// <summary>
        /// Only passed along to the caller; MesService itself does not read it.
        /// </summary>
        public string ErrorMsg;
    }

    /// <summary>
    /// 用户基础信息
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// Field names follow the server's JSON keys, upper-case ones included; Newtonsoft falls
        /// back to case-insensitive matching when no exact match exists.
        /// </summary>
        public string DISCRIMINATOR;
        public string Id;
        public string INDEX_;
        public string INV_ORG_ID;
        public string SOURCE_ID_;
        public string SYNC_ID;
        public string TIME_STAMP;
        public string VERSION_;
        public string CreateBy;
        public string CreateByName;
        public string CreateDate;
        public string UpdateBy;
        public string UpdateByName;
        public string UpdateDate;
        public string AuthenticateMode;
        public string Code;
        public string FailedPwdTimes;
        public string LdapId;
        public string Name;
        public string Password;
        public string PwdDueTime;
        public string State;
        public string UnLockTime;
        public string CurInvOrgId;
        public string Language;
        public string LastLoginTime;
        /// <summary>
        /// These two are int, so a JSON null or a non-numeric string here makes deserialization
        /// throw, and GetByCode does not catch it.
        /// </summary>
        public int LoginCount;
        public int MaxLoginCount;
        public string Theme;
    }

    public class ResourceInfo
    {
        /// <summary>
        /// Returned as an array by GetResourcesByUserId; every field is a string, timestamps
        /// included.
        /// </summary>
        public string DISCRIMINATOR { get; set; }
        public string Id { get; set; }
        public string INDEX_ { get; set; }
        public string INV_ORG_ID { get; set; }
        public string SOURCE_ID_ { get; set; }
        public string SYNC_ID { get; set; }
        public string TIME_STAMP { get; set; }
        public string VERSION_ { get; set; }
        public string CreateBy { get; set; }
        public string CreateByName { get; set; }
        public string CreateDate { get; set; }
        public string UpdateBy { get; set; }
        public string UpdateByName { get; set; }
        public string UpdateDate { get; set; }
        public string Code { get; set; }
        public string ErpOrgId { get; set; }
        public string InvOrgId { get; set; }
        public string IsByHand { get; set; }
        public string LevelId { get; set; }
        public string Name { get; set; }
    }

    public class ProcessInfo
    {
        /// <summary>
        /// Returned as an array by GetProcessByUserIdAndType; process ids are passed on as strings
        /// to GetStationsByResourceId and to the CodeID sent with a scan.
        /// </summary>
        public string ProcessId { get; set; }
        public string ProcessCode { get; set; }
        public string ProcessName { get; set; }
    }

    /// <summary>
    /// 测试项
    /// </summary>
    public class ResultItem : ViewModelBase
    {
        /// <summary>
        /// Unlike TestItemInfo, Result here is a string, and no property raises change
        /// notifications because all of them are auto-properties.
        /// </summary>
        public string DISCRIMINATOR { get; set; }
        public string Id { get; set; }
        public string INDEX_ { get; set; }
        public string INV_ORG_ID { get; set; }
        public string SOURCE_ID_ { get; set; }
        public string SYNC_ID { get; set; }
        public string TIME_STAMP { get; set; }
        public string VERSION_ { get; set; }
        public string CreateBy { get; set; }
        public string CreateByName { get; set; }
        public string CreateDate { get; set; }
        public string UpdateBy { get; set; }
        public string UpdateByName { get; set; }
        public string UpdateDate { get; set; }
        public string Batch_Num { get; set; }
        public string CheckValue { get; set; }
        public string CheckValueAll { get; set; }
        public string Description { get; set; }
        public string Item { get; set; }
        public string ItemModel { get; set; }
        public string ProcessId { get; set; }
        public string Remark { get; set; }
        public string Result { get; set; }
        public string Seq { get; set; }
        public string Standard { get; set; }
        public string TestLow { get; set; }
        public string TestMethod { get; set; }
        public string TestTool { get; set; }
        public string TestValueUnit { get; set; }
    }

    public class StationInfo
    {
        public string DISCRIMINATOR { get; set; }
        public string Id { get; set; }
        public string INDEX_ { get; set; }
        public string INV_ORG_ID { get; set; }
        public string SOURCE_ID_ { get; set; }
        public string SYNC_ID { get; set; }
        public string TIME_STAMP { get; set; }
        public string VERSION_ { get; set; }
        public string CreateBy { get; set; }
        public string CreateByName { get; set; }
        public string CreateDate { get; set; }
        public string UpdateBy { get; set; }
        public string UpdateByName { get; set; }
        public string UpdateDate { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Declared as object[], so Newtonsoft fills each element with a JSON token object rather
        /// than a typed class.
        /// </summary>
        public object[] EquipmentList { get; set; }
        public string Name { get; set; }
        public string ProcessId { get; set; }
        public string ResourceId { get; set; }
    }

    public class TestCodeInfo
    {
        /// <summary>
        /// Returned by TestCodeValidate only when Success is true; the lower-case workorder and
        /// worknumber fields still bind through case-insensitive matching.
        /// </summary>
        public string Puid;
        public string ItemId;
        public string WorkOrderId;
        public string ProductModelId;
        public string ProductModel;
        public string ProductNO;
        public string ProductName;
        public string ProductDescription;
        public string Modeldescription;
        public string workorder;
        public string worknumber;
    }

    /// <summary>
    /// Arrives from GetQcTestListByProduct and is handed back in a List to UpdateLogAndMoveProcess,
    /// where CurrentCollectData copies Code, Result, Description and other fields into TestInfo
    /// entries.
    /// </summary>
    public class TestItemInfo : ViewModelBase
    {
        /// <summary>
        ///  记录属性说明 
        /// </summary>
        public string ItemModel { get; set; }
        public string ItemType { get; set; }

        public string Item { get; set; }
        public string Description { get; set; }
        public string IsRequired { get; set; }
        public string TestTool { get; set; }
        public string TestMethod { get; set; }
        public string ValueLength { get; set; }
        /// <summary>
        /// 检测标准
        /// </summary>
        public string Standard { get; set; }
        /// <summary>
        /// 检测下限
        /// </summary>
        public string TestLow { get; set; }
        /// <summary>
        /// 检测上限
        /// </summary>
        public string TestHigh { get; set; }
        public string ProjectNo { get; set; }
        /// <summary>
        /// 检测单位
        /// </summary>
        private string testValueUnit = string.Empty;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so a bound view
        /// refreshes.
        /// </summary>
        public string TestValueUnit
        {
            get
            {
                return this.testValueUnit;
            }
            set
            {
                this.testValueUnit = value;
                RaisePropertyChanged("TestValueUnit");
            }
        }
        public string IsCollectbc { get; set; }

        /// <summary>
        /// 检测值
        /// </summary>
        private string checkValue = string.Empty;
        public string CheckValue
        {
            get
            {
                return this.checkValue;
            }
            set
            {
                this.checkValue = value;
                RaisePropertyChanged("CheckValue");
            }
        }
        public string QcType { get; set; }
        public string IsShipmentRptData { get; set; }

        /// <summary>
        /// 结果 1通过 0不通过
        /// </summary>
        private int result;
        /// <summary>
        /// Numeric in JSON: a null or non-numeric value for Result makes deserialization throw. It
        /// starts at 0, which CurrentCollectData sends as 不合格.
        /// </summary>
        public int Result
        {
            get
            {
                return this.result;
            }
            set
            {
                this.result = value;
                RaisePropertyChanged("Result");
            }
        }
        public string Seq { get; set; }
        public string ProcessType { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }
        public string AfterUnit { get; set; }
        public string BeforeUnit { get; set; }
        public string CodeRuleId { get; set; }
        public string Id { get; set; }
        public string DISCRIMINATOR { get; set; }
        public string INDEX_ { get; set; }
        public string INV_ORG_ID { get; set; }
        public string SOURCE_ID_ { get; set; }
        public string SYNC_ID { get; set; }
        public string TIME_STAMP { get; set; }
        public string VERSION_ { get; set; }
        public string CreateBy { get; set; }
        public string CreateByName { get; set; }
        public string CreateDate { get; set; }
        public string UpdateBy { get; set; }
        public string UpdateByName { get; set; }
        public string UpdateDate { get; set; }
        /// <summary>
        /// CurrentCollectData sends Code, not Item, as the test item key.
        /// </summary>
        public string Code { get; set; }
        public string ItemId { get; set; }
        public string Batch_Num { get; set; }
    }
    #endregion
}
