using System;
using System.Collections;

namespace AddressFind.Example
{
    public class Program
    {
        /// <summary>
        /// 範例：第一個參數為 XML 資料夾，其後每個參數為一個地址
        /// </summary>
        /// <param name="args"></param>
        public static void Main(string[] args)
        {
            AddressFindingHandler handler = new AddressFindingHandler();
            Console.WriteLine(handler.Get_Version_Number()[0]);

            // One line for each address, in order: the station number and name, or "not found".
            for (Int32 i = 1; i < args.Length; i++)
            {
                ArrayList retArr = handler.AddressToArrival(args[i], args[0]);
                if (retArr == null) Console.WriteLine(args[i] + " not found");
                else Console.WriteLine(args[i] + " " + retArr[0] + " " + retArr[1]);
            }
        }
    }
}
