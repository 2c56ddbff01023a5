using System;
using Beltetro.Common;

namespace OBRIRIO.Client
{
    /// <summary>
    /// The client's log: one line per server call, shown on the debug page and in sign-in errors.
    /// </summary>
    public class ClientConsole : ModelBase
    {
        private const int MaxLength = 16384;
        private string _output = "";

        public string Output { get => _output; private set => SetProperty(ref _output, value); }

        public void WriteLine(string line)
        {
            var text = Output + DateTime.Now.ToString("HH:mm:ss") + " " + line + Environment.NewLine;
            Output = text.Length > MaxLength ? text.Substring(text.Length - MaxLength) : text;
        }

        public void Clear()
        {
            Output = "";
        }
    }
}
