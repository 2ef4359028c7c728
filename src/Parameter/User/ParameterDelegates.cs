namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    /// <summary>Re-enters a value change on the control's thread.</summary>
    public delegate void ValueChangedDelegate(object val, ulong time, object pIUnkParam);

    /// <summary>Re-enters an attribute change on the control's thread.</summary>
    public delegate void AttributeChangedDelegate(string attributeName, object attributeValue, object pIUnkParam);
}
