/*
 * Runs a search query and hands the list of CoreModel results to the callback.
 */
using Microsoft.Xbox.Samples.Video.Models;
using System;
using System.Collections.Generic;

namespace Microsoft.Xbox.Samples.Video.Services
{
    public interface ISearchDataProvider
    {
        void GetSearchResult(string query, Action<List<CoreModel>> callback);
    }
}
