using System.Data.SqlClient;
using CommonCore;
using ElviBex;


namespace SiteCore
{
     //===================================
    //FieldNameMode 字段名称模式（Name或Title）(公共部分/常规参数类)
    public enum FieldNameMode
    {
            #region ## 本对象"私有序成员"的枚举定义类型
            //
            //注： column.define(.config) 定义文件中，Attrtibute属性值，strMode的值使用的是模式(Name,Title)
            //
        Name = 0,   //自带索引值
        Title = 1,
        /// <summary>
        /// English and UniCode share values with Name and Title, so ToString may return either
        /// name.
        /// </summary>
        English = 0,  //自带索引值 已过期的名称
        UniCode = 1,  //已过期的名称

            #endregion
    }//EnumFieldNameMode
}
