/*
 * Checks that an AxUserCpuCard with no hosted ActiveX control throws InvalidActiveXStateException
 * from its calls.
 */
using System.Windows.Forms;
using AxUSERCPUCARDLib;
using Xunit;

namespace BackEnd.Tests
{
    public class CardTests
    {
        [Fact]
        public void AWrapperWithNoControlRefusesACall()
        {
            AxUserCpuCard card = new AxUserCpuCard();
            Assert.Throws<AxHost.InvalidActiveXStateException>(() => card.InitCpuCard());
            Assert.Throws<AxHost.InvalidActiveXStateException>(() => card.GetICCInfo(0));
        }
    }
}
