using System.Windows;
using System.Windows.Controls;

namespace UIControl
{
    /// <summary>
    /// 专用数值增强控件（带输入输出色阶控制条）
    /// </summary>
    public class SpecificFilterControl : RadioButton
    {
        #region 构造函数
        /// <summary>
        /// 专用数值增强静态构造函数
        /// </summary>
        static SpecificFilterControl()
        {
            //重写默认类型
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SpecificFilterControl), new FrameworkPropertyMetadata(typeof(SpecificFilterControl)));
        }
        #endregion 构造函数
    }
}
