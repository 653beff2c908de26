using Welletec.Pilot.SDK;

namespace ProjectCloneWizard.Tools
{
    public static class TypeExtensions
    {
        /// <summary>
        /// A folder is a type that can hold other elements.
        /// </summary>
        public static bool IsFolder(this IType type)
        {
            return type.Children.Count > 0;
        }
    }
}
