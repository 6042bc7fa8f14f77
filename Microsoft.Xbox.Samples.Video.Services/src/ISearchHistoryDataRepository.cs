/*
 * Records search queries and returns the stored history through a callback instead of a return
 * value.
 */
using System;
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services
{
    public interface ISearchHistoryDataRepository
    {
        void AddSearchHistory(string query);

        void GetSearchHistory(Action<List<string>> searchHistory);
    }
}
