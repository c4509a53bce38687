// 宿主的一小部分：真正的卡管理器不在这里，这个例子只建 Service 并按行调用它。
using System;
using System.IO;
using Newtonsoft.Json;
using Raldatro.CardManager.RemoteService;
using Raldatro.CardManager.RemoteService.Data;
using Raldatro.CardManager.RemoteService.NorraTro;

namespace Example
{
    /// <summary>
    /// Shape of settings.json as Main reads it. All nine values go to Service in the order of its
    /// constructor's parameters, and the first three also go to RemoteCall.
    /// </summary>
    class Settings
    {
        public string AppId { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string GatewayIP { get; set; }
        public int GatewayPort { get; set; }
        public string GatewayAccount { get; set; }
        public string GatewayKey { get; set; }
        public string GatewayCode { get; set; }
        public string GatewayNumber { get; set; }
    }

    class Program
    {
        static void Main(string[] args)
        {
            // A first command-line argument replaces the default settings.json next to the
            // program. A missing file or bad JSON throws here, outside the try, and ends the
            // program.
            var path = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "settings.json");
            var s = JsonConvert.DeserializeObject<Settings>(File.ReadAllText(path));
            IService service = new Service(s.AppId, s.Password, s.Server, s.GatewayIP, s.GatewayPort, s.GatewayAccount, s.GatewayKey, s.GatewayCode, s.GatewayNumber);
            // GetBalance is called on this object directly rather than through the service. It
            // uses the same AppId, Password and Server as the service.
            var remote = new RemoteCall(s.AppId, s.Password, s.Server);

            string line;
            // Reading ends at end of input or at a line that trims to exactly quit. The match is
            // case-sensitive, so QUIT falls through to the help text.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // At most three words are split off, so the text of send keeps its inner spaces:
                // "send 1064 a b" gives send, 1064 and "a b".
                var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                // An empty or all-blank line gives no words, so command is empty and the help text
                // prints.
                var command = words.Length > 0 ? words[0] : "";
                // Each command needs an exact word count, so missing or extra arguments reach the
                // help text. Any exception from a call is printed as type and message, and the
                // loop goes on.
                try
                {
                    if (command == "hello" && words.Length == 1)
                    {
                        Console.WriteLine("Hello: {0}", service.Hello());
                    }
                    else if (command == "sms" && words.Length == 1)
                    {
                        Console.WriteLine("IsSupportSms: {0}", service.IsSupportSms());
                    }
                    else if (command == "card" && words.Length == 2)
                    {
                        CardData card = null;
                        // card is filled through ref and read only when GetCard returns true.
                        // Otherwise the number is reported as not existing.
                        if (service.GetCard(words[1], ref card))
                            Console.WriteLine("IccId {0}, State {1}, RunState {2}, Activating {3}, Balance {4}, Traffic {5}", card.IccId, card.State, card.RunState, card.Activating, card.Balance, card.Traffic);
                        else
                            Console.WriteLine("{0}: 号码不存在", words[1]);
                    }
                    else if (command == "balance" && words.Length == 2)
                    {
                        var balance = remote.GetBalance(words[1]);
                        // Only status "0" counts as success, and only then is result[0] read. Any
                        // other status prints the status and message.
                        if (balance.status == "0")
                            Console.WriteLine("Balance {0}", balance.result[0].balance);
                        else
                            Console.WriteLine("refused: status {0}, {1}", balance.status, balance.message);
                    }
                    else if (command == "send" && words.Length == 3)
                    {
                        Console.WriteLine("SendSms: {0}", service.SendSms(words[1], words[2]));
                    }
                    else if (command == "query" && words.Length == 2)
                    {
                        // The current time is passed as start, with a null command. A null result
                        // means nothing has come back yet; otherwise IsStateReport picks the
                        // label.
                        var result = service.QuerySms(words[1], DateTime.Now, null);
                        if (result == null)
                            Console.WriteLine("nothing yet");
                        else
                            Console.WriteLine("{0}: {1}", result.IsStateReport ? "state report" : "reply", result.Content);
                    }
                    else
                    {
                        Console.WriteLine("commands: hello | sms | card SIM | balance SIM | send SIM TEXT | query SIM | quit");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
                }
            }
        }
    }
}
