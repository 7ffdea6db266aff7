/*
 * Contract for receiving progress updates and a completion notice, each with an untyped payload.
 */
namespace LibNotifier
{
    public interface IProgress
    {
        void updateProgress(object aObject);

        void notifyComplete(object aObject);
    }
}
