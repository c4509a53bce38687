/*
 * Drives Service and RemoteCall against the shared Operator fixture. Card lookups and balance
 * queries go to the web side; SMS sending and reply polling go to the gateway side. The three card
 * numbers must exist in operator.json with the states these tests expect. The SMS tests send a
 * command, then poll QuerySms until a reply or state report comes back, and the expected reply
 * text equals the text sent.
 */
using System;
using System.Threading;
using Raldatro.CardManager.RemoteService.Data;
using Raldatro.CardManager.RemoteService.NorraTro.Library;
using Xunit;

namespace Raldatro.CardManager.RemoteService.NorraTro.Tests
{
    [Collection("Operator")]
    public class ServiceTests
    {
        /// <summary>
        /// These numbers must match cards in operator.json: one with SMS service, one that yields
        /// the no-SMS state report, and one whose RunState is false.
        /// </summary>
        const string SmsCard = "1440312345601";
        const string NoSmsCard = "1440312345602";
        const string StoppedCard = "1440312345603";

        OperatorFixture Operator { get; set; }

        public ServiceTests(OperatorFixture fixture)
        {
            Operator = fixture;
        }

        [Fact]
        public void GetCardFillsTheCardFromTheOperator()
        {
            var service = Operator.NewService();
            CardData card = null;
            // The card goes in null and comes back filled; the return value says whether the
            // operator knows the number.
            Assert.True(service.GetCard(SmsCard, ref card));
            Assert.Equal("89860412345678901201", card.IccId);
            Assert.Equal("正常", card.State);
            Assert.True(card.RunState);
            Assert.True(card.Activating);
            // (20480 + 512) / 1024
            Assert.Equal(20.5m, card.Traffic);

            card = null;
            Assert.True(service.GetCard(NoSmsCard, ref card));
            Assert.Equal("待激", card.State);
            Assert.True(card.RunState);
            Assert.False(card.Activating);
            Assert.Equal(0m, card.Traffic);

            card = null;
            Assert.True(service.GetCard(StoppedCard, ref card));
            Assert.False(card.RunState);

            card = null;
            // An unknown number gives false, not an exception.
            Assert.False(service.GetCard("1440399999999", ref card));
            var wrong = new CardData { SimId = "other" };
            // A card passed in must already carry the requested number; a card with a different
            // SimId is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => service.GetCard(SmsCard, ref wrong));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            CardData card = null;
            var ex = Assert.Throws<RemoteCallException>(() => Operator.NewService(password: "wrong").GetCard(SmsCard, ref card));
            // The exception message is expected to carry exactly this text.
            Assert.Equal("appid 或 token 不正确", ex.Message);
        }

        [Fact]
        public void GetBalanceReturnsTheHeldBalance()
        {
            // RemoteCall is used directly to see the raw fields: status "0" means success, and the
            // balance comes back as a string with its sign and two decimals kept.
            var remote = new RemoteCall(Operator.Data.AppId, Operator.Data.Password, "http://127.0.0.1:" + Operator.Data.WebPort);
            var balance = remote.GetBalance(StoppedCard);
            Assert.Equal("0", balance.status);
            Assert.Equal("-3.20", balance.result[0].balance);
            // An unknown card gives a non-zero status, not an exception.
            Assert.NotEqual("0", remote.GetBalance("1440399999999").status);
        }

        static QueryResult Poll(Service service, string sim, Func<QueryResult, bool> done)
        {
            QueryResult result = null;
            // The loop makes up to 50 queries 100 ms apart, about 5 s in all, and ends early once
            // done accepts a result. A null result never ends the loop early. If no try succeeds,
            // the last result, possibly null, is returned and the caller's assertion fails.
            for (int i = 0; i < 50 && (result == null || !done(result)); i++)
            {
                Thread.Sleep(100);
                result = service.QuerySms(sim, DateTime.Now, null);
            }
            return result;
        }

        [Fact]
        public void SendSmsThenQuerySmsGivesTheReply()
        {
            var service = Operator.NewService();
            Assert.True(service.SendSms(SmsCard, "查询 ip"));
            // Skipping state reports keeps a delivery report from ending the poll before the reply
            // arrives.
            var result = Poll(service, SmsCard, r => !r.IsStateReport);
            Assert.Equal("查询 ip", result.Content);
            Assert.False(result.IsStateReport);
        }

        [Fact]
        public void CardWithoutSmsServiceGivesAStateReport()
        {
            var service = Operator.NewService();
            service.SendSms(NoSmsCard, "status");
            // The first result of any kind is taken, since this card only ever yields the state
            // report.
            var result = Poll(service, NoSmsCard, r => true);
            Assert.True(result.IsStateReport);
            Assert.Equal("无短信服务", result.Content);
        }

        [Fact]
        public void LongReplyIsReassembled()
        {
            var service = Operator.NewService();
            // The command is 14 + 80 + 4 = 98 characters, and the poll must return all of them as
            // one Content.
            var command = "set apn=cmiot;" + new string('x', 80) + ";end";
            service.SendSms(StoppedCard, command);
            var result = Poll(service, StoppedCard, r => !r.IsStateReport);
            Assert.Equal(command, result.Content);
        }

        [Fact]
        public void WrongGatewayKeyThrowsLoginException()
        {
            // The gateway login is attempted inside SendSms, so a refused key surfaces there.
            Assert.Throws<LoginException>(() => Operator.NewService(gatewayKey: "wrong").SendSms(SmsCard, "status"));
        }

        [Fact]
        public void SendSmsReconnectsAfterTheGatewayDropsTheLink()
        {
            var service = Operator.NewService();
            service.SendSms(SmsCard, "first");
            Assert.Equal("first", Poll(service, SmsCard, r => !r.IsStateReport).Content);

            // Stopping the gateway drops the service's link. The new gateway reuses
            // Data.GatewayPort and is stored on the fixture so that Dispose stops it.
            Operator.Gateway.Stop();
            Operator.Gateway = new Operator.Gateway(Operator.Data);
            Operator.Gateway.Start();
            // The pause gives the new gateway a moment to start; the second send only succeeds if
            // the service connects again.
            Thread.Sleep(300);

            service.SendSms(SmsCard, "second");
            Assert.Equal("second", Poll(service, SmsCard, r => !r.IsStateReport).Content);
        }
    }
}
