// Stand-in for the view_common library, written from its callers in the property editor.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Stingray.View
{
    public static class SharedResources
    {
        /// <summary>
        /// Merges the resource dictionary at the relative pack URI into the running application's
        /// resources, once; loading the same URI again does nothing.
        /// </summary>
        public static void Load(Uri uri)
        {
            if (Loaded.Add(uri))
            {
                Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
            }
        }

        private static readonly HashSet<Uri> Loaded = new HashSet<Uri>();
    }

    /// <summary>
    /// Only the type of PropertyEditorViewModel.ThumbnailImageProvider; nothing calls a member of it.
    /// </summary>
    public class ThumbnailImageProvider
    {
    }
}
