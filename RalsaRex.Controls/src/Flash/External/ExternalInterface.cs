/*
 * Handler type for external interface calls that returns the call's result.
 */
namespace Flash.External {
    public delegate object ExternalInterfaceCallEventHandler(object sender, ExternalInterfaceCallEventArgs e);
}
