/*
 * A DescriptionAttribute whose Description is read from the "NextDesignerWPF.Resource" resources
 * of the executing assembly. The lookup uses the stored key and the "en" culture. When the key is
 * missing or its text is blank, the result is "[[key]]".
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Text;

namespace NextDesignerWPF.Localization
{
    /// <summary>
    /// 应用属性
    /// </summary>
    public class LocalizedDescriptionAttribute : DescriptionAttribute
    {
        //资源管理器
        ResourceManager _resourceManager;
        /// <summary>
        /// This key is used on every read of Description; resources are not cached.
        /// </summary>
        string _resourceKey;

        /// <summary>
        /// 资源类型
        /// </summary>
        /// <param name="resourceKey">关键字</param>
        /// <param name="resourceType">资源类型</param>
        public LocalizedDescriptionAttribute(string resourceKey, Type resourceType)
        {
            //初始化资源管理器
            ResourceManager man = new ResourceManager("NextDesignerWPF.Resource", Assembly.GetExecutingAssembly());
            _resourceManager = man;

            CultureInfo enCultureInfo = new CultureInfo("en");
            string keyValue = _resourceManager.GetString("TestLocalization", enCultureInfo);


            _resourceKey = resourceKey;
        }
        /// <summary>
        /// For example, the key "Width" with no matching resource gives "[[Width]]".
        /// </summary>
        public override string Description
        {
            get
            {
                //指定当前语言环境
                CultureInfo enCultureInfo = new CultureInfo("en");
                //获取指定键的本地化字符串
                string localizedString = _resourceManager.GetString(_resourceKey, enCultureInfo);

                // Text made only of whitespace is treated like a missing entry.
                if (string.IsNullOrWhiteSpace(localizedString))
                {
                    return string.Format("[[{0}]]", _resourceKey);
                }
                return localizedString;
            }
        }
    }
}
