using Allavia.WebIntelli.Common;
using Allavia.Quick;

namespace Allavia.WebIntelli.Core
{
    /// <summary>
    /// 网站状态
    /// </summary>
    public enum WebSiteState : int 
    {
        /// <summary>
        /// 无会员
        /// </summary>
        Null = 0, //无会员
        /// <summary>
        /// 未备份到FTP备份节点或 未备份到WEB备份节点
        /// </summary>
        Empty = 1, //未备份到FTP备份节点 未备份到WEB备份节点
        /// <summary>
        /// 运行中
        /// </summary>
        Runing = 2,//运行中
        /// <summary>
        /// 已暂停
        /// </summary>
        Pause = 3,//已暂停
        /// <summary>
        /// 发生错误 
        /// </summary>
        PauseWithError = 4, //发生错误 
        /// <summary>
        /// 已备份到FTP备份节点
        /// </summary>
        Backup = 5,//已备份到FTP备份节点
        /// <summary>
        /// 备份有错误
        /// </summary>
        BackupWithError = 6,//备份有错误
        /// <summary>
        /// 载入中
        /// </summary>
        Loading = 10,//载入中
        /// <summary>
        /// 正在创建
        /// </summary>
        Creating = 11,//正在创建
        /// <summary>
        /// 正在还原
        /// </summary>
        Restoring = 12 ,//正在还原
        /// <summary>
        /// 正在克隆
        /// </summary>
        Cloning = 13,//正在克隆
    }
}
