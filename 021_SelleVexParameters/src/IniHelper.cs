using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SelleVex.Parameters
{
    public static class IniHelper
    {
        public static Dictionary<string, string> ToDictionary(string pathToIni)
        {
            var dict = new Dictionary<string, string>();
            var lines = File.ReadAllLines(pathToIni, Encoding.UTF8);
            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line) || line.StartsWith("[") || line.StartsWith(";"))
                    continue;
                var splitted = line.Split('=');
                switch (splitted.Length)
                {
                    case 0:
                        //Пропускаем, непонятно что тут есть...
                        continue;
                    case 1:
                        if (!dict.ContainsKey(splitted[0]))
                            dict.Add(splitted[0], string.Empty);
                        break;
                    default:
                        if (!dict.ContainsKey(splitted[0]))
                            dict.Add(splitted[0], splitted[1]);
                        break;
                }
            }
            return dict;
        }
    }
}
