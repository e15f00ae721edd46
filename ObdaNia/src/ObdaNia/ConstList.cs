/*
 * Holds the fixed texts for the add, delete and edit entries of a context menu.
 */
namespace ObdaNia
{
    public class ConstList
    {
        public const string ContextMenu_AddItem = "Add";
        public const string ContextMenu_DeleteItem = "Delete";
        public const string ContextMenu_EditItem = "Edit";
    }
}
