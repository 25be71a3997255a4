using System.Web;

namespace ZalbeNo.Common
{
    /// <summary>
    /// 业务日志类型枚举
    /// </summary>
    public enum EnumOperationLogType
    {
        /// <summary>
        /// 查询
        /// </summary>
        Query,
        /// <summary>
        /// 新增
        /// </summary>
        Add,
        /// <summary>
        /// 修改
        /// </summary>
        Update,
        /// <summary>
        /// 删除
        /// </summary>
        Delete,
        /// <summary>
        /// 错误日志
        /// </summary>
        Error,
        /// <summary>
        /// 其它
        /// </summary>
        Other
    }

    /// <summary>
    /// 日志消息类型枚举
    /// </summary>
    public enum EnumLogMsgTypeEnum
    {
        /// <summary>
        /// 消息
        /// </summary>
        Info,
        /// <summary>
        /// 错误
        /// </summary>
        Error,
        /// <summary>
        /// DEBUG
        /// </summary>
        Debug
    }
}
