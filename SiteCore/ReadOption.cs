using System.Data.SqlClient;
using CommonCore;
using ElviBex;

namespace SiteCore
{
    //===================================
    //ReadOption 读取操作选项
    //用处：Column对象-ReadData方法，读取数据的筛选方式参数之一，设置数据读取方式
    public enum ReadOption
    {
            #region 本对象"私有序成员"的枚举定义类型
            /// <summary>
            /// 读取全部
            /// </summary>
        ReadAll = 1,
            /// <summary>
            /// 读取一条数据
            /// </summary>
        ReadOne = 2,
            /// <summary>
            /// 读取部分
            /// </summary>
        ReadTopSome = 3,
            /// <summary>
            /// 不排序
            /// </summary>
        NoOrder =  4,
            /// <summary>
            /// 按数字降序
            /// </summary>
        OrderByDesc = 5,
            /// <summary>
            /// 按数字升序
            /// </summary>
        OrderByAcs =  6
            #endregion
    }//ReadOption
}
