/*
 * Returns a random number of gift cards that differ only in id, after a random wait, with no
 * network call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Forms.Model;
using TalvoTia.Model;
using TalvoTia.Provider.Core;

namespace TalvoTia.Provider
{
    public class GiftCardProviderFake : GiftCardProvider
    {
        public GiftCardProviderFake()
        {
        }

        public async Task<CallResult<IEnumerable<GiftCard>>> GetGiftCards()
        {
            // Makes 5 to 9 cards, since Random.Next excludes its upper bound. Every card shares
            // the same image and link and has its boolean set to true.
            var n = new Random().Next(5, 10);

            var giftCards = new List<GiftCard>();

            for (var i = 0; i < n; i++)
            {
                var id = i.ToString();
                var imageUrl = @"https://quifinanza.it/wp-content/uploads/sites/5/2016/04/nike-logo-1217.jpg?w=512";
                var linkUrl = @"https://quifinanza.it/soldi/lincredibile-storia-del-logo-della-nike-che-pochi-conoscono/64486/";

                var giftCard = new GiftCard(id, imageUrl, linkUrl, true);

                giftCards.Add(giftCard);
            }

            // Waits 1000 to 4000 ms, because Next(1, 5) yields 1 to 4 seconds.
            await Task.Delay(new Random().Next(1, 5) * 1000);

            IEnumerable<GiftCard> response = giftCards;

            return new CallResult<IEnumerable<GiftCard>>(CallStatus.Succeeded, response);
        }
    }
}
