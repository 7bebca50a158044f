/*
 * Contract that reports whether a database update is needed and applies it by path.
 */
namespace Structure.FixTools
{
    public interface IIssueFixer
    {
        void FixIssue (string pathToDatabaseToUpdate);

        bool UpdateRequired ();
    }
}
