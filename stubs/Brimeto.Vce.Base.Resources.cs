// Stand-in for the office program's base resources (Brimeto.Vce.Base.Resources). Not the real one.
// Resource keys equal their own member names.
namespace Brimeto.Vce.Base.Resources
{
    public static class StringResourceLocator
    {
        public static class CoreDataVclData
        {
            public const string ArgnullMinmax = "ArgnullMinmax";
            public const string SNMinMaxCheck = "SNMinMaxCheck";
            public const string ForwardReverseCheck = "ForwardReverseCheck";
        }
    }
}
