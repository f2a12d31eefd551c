/*
 * Three generator choices with implicit values 0, 1 and 2.
 */
namespace NextDesignerConnector.DataModels.Enums
{
    public enum GeneratorMethodsEnum
    {
        FirstMethod,
        SecoundMethod,
        ThirdMethod
    }
}
