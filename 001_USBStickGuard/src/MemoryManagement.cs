/// <summary>
/// The self memory optimization: collects garbage and waits for finalizers; never throws.
/// </summary>
static class MemoryManagement
{
    public static void TearMemory()
    {
        try
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            System.GC.Collect();
        }
        catch
        {
        }
    }
}
