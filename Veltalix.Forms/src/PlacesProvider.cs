/*
 * Async place lookup: a text search near an optional center within a timeout, and fetching one
 * place's details by id, possibly null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Veltalix.Forms.Model;

namespace Veltalix.Forms
{
    public interface PlacesProvider
    {
        Task<IEnumerable<Place>> GetPlaces(string searchQuery, double? centerLatitude, double? centerLongitude, TimeSpan requestTimeout);

        Task<Place?> GetDetailedPlace(string placeId, TimeSpan timeout);
    }
}
