/*
 * An observer receives notifications through Update, which callers may invoke with no argument,
 * passing null.
 */
namespace LibNotifier
{
    public interface IObserver
    {
        void Update(object obj = null);
    }
}
