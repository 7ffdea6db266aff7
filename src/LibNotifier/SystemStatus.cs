/*
 * Keeps one process-wide operation state that code sets and reads through Check. Reading Check
 * while the state is Cancel throws, so code that polls it stops by exception instead of testing
 * the returned value.
 */
namespace LibNotifier
{
    /// <summary>
    /// Suspend is value 0 and therefore default(State), which is why the constructor sets None
    /// explicitly.
    /// </summary>
    public enum State { Suspend = 0, Resume, Cancel, None}
    public class SystemStatus
    {
        private State state;
        private static SystemStatus instance;

        private SystemStatus() 
        {
            state = State.None;
        }

        public static SystemStatus Instance() 
        {
            if (instance == null)
            {
                instance = new SystemStatus();
            }
            return instance;
        }

        public State Check
        {
            get 
            {
                // Cancel is not cleared by the throw, so every later read also throws until
                // another state is assigned.
                if(State.Cancel == this.state)
                    throw new System.Exception("Cancel-Operation");
                return this.state; 
            }
            set { this.state = value; }
        }
    }
}
