/*
 * Opens and immediately closes the serial port named by the first command-line argument; with no
 * arguments, does nothing.
 */
using System.IO.Ports;
namespace virtual_com_init_for_Mitsubishi_A_series
{
    class Program
    {
        static void Main(string[] args)
        {
            if (args.Length!= 0)
            {
                SerialPort com = new SerialPort(args[0]);
                com.Open();
                com.Close();
            }
        }
    }
}
