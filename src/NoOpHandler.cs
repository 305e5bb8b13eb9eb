/*
 * Supplies an event handler that ignores every event it receives.
 */
namespace IBM.Data.Tools.Model{
    public class NoOpHandler{
        /// <summary>
        /// The body is empty, but it is virtual, so subclasses can override it.
        /// </summary>
        public virtual void Handle ( object sender , ObjectEventArgs e ) {
        }
    }
}
