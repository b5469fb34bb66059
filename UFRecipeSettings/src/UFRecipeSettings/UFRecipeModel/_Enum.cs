/*
 * Declares enums for link access mode, editing control kind and string encoding choice.
 */
namespace UFRecipeSettings.UFRecipeModel
{
    /// <summary>
    /// 点位类型枚举
    /// </summary>
    public enum LinkType
    {
         None = 0, 
         OnlyRead = 1,
         OnlyWrite = 2, 
         /// <summary>
         /// The value 3 equals OnlyRead | OnlyWrite numerically.
         /// </summary>
         ReadWrite = 3
    }
    /// <summary>
    /// 控件类型
    /// </summary>
    public enum EditValueControlTypeEnum
    {
        CheckBox,
        RadioButton,
        EditDisplay,
        ComboBox,
        ListView,
    }

    /// <summary>
    ///编码方式
    /// </summary>
    public enum StringEncodingType
    {
       /// <summary>
       /// With no explicit values, ASCII is 0 and so the default.
       /// </summary>
       ASCII,
       Unicode,
       UTF32,
       UTF7,
       UTF8
    }

}
