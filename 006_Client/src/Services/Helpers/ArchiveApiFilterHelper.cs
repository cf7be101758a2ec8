/*
 * Builds the indented JSON load-options body for archive queries. It turns a page size and a
 * 1-based page number into skip and take, and adds the filter set as the sort entries.
 */
using System.Collections.Generic;
using Client.Providers.Utilities;
using Newtonsoft.Json;

namespace Client.Services.Helpers
{
    public static class ArchiveApiFilterHelper
    {
        public static string CreateJsonFilter(int take, int pageNumber, ArchiveFilterSet archiveFilters)
        {
            int skip = 0;
            // Page 3 with take 50 gives skip 100. A take below 1 gives skip -1 whatever the page.
            skip = take < 1 ? -1 : take * (pageNumber - 1);

            return JsonConvert.SerializeObject(new
            {
                loadOptions = new
                {
                    sorts = ((List<object>)archiveFilters).ToArray(),
                    skip = skip,
                    take = take,
                    requireTotalCount = false,
                    copySortOptions = true,
                },
            },
            Formatting.Indented);
        }
    }
}
