/*
 * Implements the card's COM event interface as a sink that keeps the owning control given at
 * construction.
 */
namespace AxUSERCPUCARDLib
{
    using System.Windows.Forms;
    using System.Runtime.InteropServices;

    /// <summary>
    /// No class interface is generated, so COM sees only the implemented event interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxUserCpuCardEventMulticaster :  USERCPUCARDLib._DUserCpuCardEvents
    {
        private AxUserCpuCard parent;

        public AxUserCpuCardEventMulticaster(AxUserCpuCard parent)
        {
            this.parent = parent;
        }
    }
}
