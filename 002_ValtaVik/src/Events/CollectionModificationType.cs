/*
 * Three kinds of change a collection can report: Created, Deleted or Modified.
 */
namespace ValtaVik.Events
{
    public enum CollectionModificationType { Created, Deleted, Modified }
}
