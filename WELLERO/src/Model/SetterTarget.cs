/*
 * Enumerates three setter targets: a group, a visual or a visual set.
 */
namespace WELLERO.Model
{
    public enum SetterTarget
    {
        Group,
        Visual,
        VisualSet
    }
}
