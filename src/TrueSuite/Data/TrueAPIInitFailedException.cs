using System;

namespace TrueSuite.Data
{
    /// <summary>
    /// Stands for a TrueAPI that could not start; MainWindow then skips the upgrade steps.
    /// </summary>
    public class TrueAPIInitFailedException : Exception
    {
    }
}
