/*
 * Wraps an Outlook Items collection in COMDisposeBase. IsValid is true only when both the wrapper
 * and its wrapped collection are non-null.
 */
using Outlook = Microsoft.Office.Interop.Outlook;

namespace AddinImpl.MAPI
{
    public class ItemsWrapper : COMDisposeBase<Outlook.Items>
    {
        public Outlook.Items Items { get { return COM; } }
        public ItemsWrapper(Outlook.Items items)
            : base(items)
        {
        }
        public static bool IsValid(ItemsWrapper wrapper)
        {
            return wrapper != null && wrapper.Items != null;
        }
    }
}
