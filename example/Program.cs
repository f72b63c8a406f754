using System;

namespace FendeBex.CS.Example
{
	/// <summary>
	/// The library's example: sets COLUMN to VALUE in every row of FILE when asked, then prints each
	/// row of FILE as markup.
	/// dotnet run --project example -- FILE [--headers] [COLUMN=VALUE]
	/// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- FILE [--headers] [COLUMN=VALUE]");
                return 1;
            }

            string fileName = args[0];
            bool hasColumnHeaders = false;
            string column = null;
            string value = null;
            for (int cntr = 1; cntr < args.Length; cntr++)
            {
                int split = args[cntr].IndexOf('=');
                if (args[cntr] == "--headers")
                    hasColumnHeaders = true;
                else if (split > 0)
                {
                    column = args[cntr].Substring(0, split);
                    value = args[cntr].Substring(split + 1);
                }
            }

            if (column != null)
            {
                // Every row must be read before Close, or the rows not reached are lost from the file.
                XmlCsvReadWriter writer = new XmlCsvReadWriter(fileName, hasColumnHeaders, true);
                while (writer.Read())
                    writer[column] = value;
                writer.Close();
            }

            XmlCsvReader reader = new XmlCsvReader(fileName, hasColumnHeaders);
            while (reader.Read())
                Console.WriteLine(reader.ReadOuterXml());
            reader.Close();
            return 0;
        }
    }
}
