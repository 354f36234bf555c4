// Stand-in for the property descriptors library, written from its callers in the property editor.
using System.Linq;

namespace Stingray.PropertyDescriptors
{
    public static class PropertyPathUtils
    {
        /// <summary>
        /// Walks a dotted path through public properties. An empty path gives the root, and a null
        /// on the way gives null.
        /// </summary>
        public static object GetValue(object root, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return root;
            }
            return path.Split('.').Aggregate(
                root, (owner, name) => owner?.GetType().GetProperty(name).GetValue(owner));
        }

        public static string CombinePropertyPath(string owner_path, string path)
            => string.IsNullOrEmpty(owner_path) ? path : owner_path + "." + path;
    }
}
