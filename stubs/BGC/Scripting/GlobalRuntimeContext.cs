// Toolkit replacement (BGC.Scripting): the context a battery's scripts run in. The tasks hold it;
// nothing of it is called here.
namespace BGC.Scripting
{
    public class GlobalRuntimeContext { }
}
