// Test-side shim for the two WPF names that src/'s non-UI files touch; WPF is not on this runtime.
namespace System.Windows.Controls
{
}

namespace System.Windows.Data
{
    public static class BindingOperations
    {
        public static void EnableCollectionSynchronization(System.Collections.IEnumerable collection, object lockObject)
        {
        }
    }
}
