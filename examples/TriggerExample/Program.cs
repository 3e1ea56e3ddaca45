using System;
using JalreRia.Public;

namespace TriggerExample
{
    /// <summary>
    /// Times one external trigger: TriggerExample.exe SERIAL
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            var device = new IxdeVexpublic(args[0]);

            device.SetSensorPort(IxdeVexCommands.SensorPortDirection.TriggerIn, IxdeVexCommands.SensorPortPolarity.LowToHigh);
            device.SetTrigger(0, IxdeVexCommands.ExtTriggerMode.Single);
            device.ArmTrigger();

            var status = device.WaitAcquisition();
            if (status == null)
                Console.WriteLine("Status: Off");
            else
                Console.WriteLine("Status: {0}, elapsed: {1} us", status.Status, status.ElapsedTimeUs);

            device.Close();
        }
    }
}
