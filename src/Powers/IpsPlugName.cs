namespace Lornevia.CommonAndInterfaces.Utility.Powers
{
    /// <summary>The four outlets of the power switch; the outlet number is the value plus one.</summary>
    public enum IpsPlugName
    {
        Plug1 = 0,
        Plug2 = 1,
        Plug3 = 2,
        Plug4 = 3,
    }
}
