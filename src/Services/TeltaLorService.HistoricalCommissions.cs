/*
 * Runs one OData request and maps each returned JSON record into a HistoricalCommission, including
 * its nested period and its paid rank resolved from the rank list. Any non-success status or a
 * zero record count yields an empty array instead of an error.
 */
using TeltaLor.WebService;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Mobile.Core.Services.Solnenia;
using Newtonsoft.Json;
using PCLCrypto;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Mobile.Core.Services
{
    public partial class TeltaLorService : IDataService
    {
        private async Task<IEnumerable<HistoricalCommission>> ParseHistoricalCommissionPagesAsync(SolneniaODataClient ctx, ODataRequest req)
        {
            var apiResponse = await ctx.GetAsync(req);

            var models = new List<HistoricalCommission>();

            if (apiResponse.Status == ResultStatus.Success && apiResponse.RecordCount > 0)
            {
                var data = apiResponse.Json;
                // Ranks are fetched once, before mapping, so each record's rank lookup searches
                // the same in-memory list.
                var ranks = await GetRanksAsync();
                models.AddRange(data.Select(c =>
                      {
                          // Period values come from the CommissionRun object nested inside each
                          // record, not from the record itself.
                          var per = c["CommissionRun"]["Period"];

                          return new HistoricalCommission
                          {
                              CustomerID = (int)c["CustomerID"],
                              CurrencyCode = (string)c["CurrencyCode"],
                              Total = (decimal)c["Total"],
                              CommissionRunID = (int)c["CommissionRunID"],
                              Earnings = (decimal)c["Earnings"],
                              PreviousBalance = (decimal)c["PreviousBalance"],
                              BalanceForward = (decimal)c["BalanceForward"],
                              Fee = (decimal)c["Fee"],
                              PaidRank = ranks.FirstOrDefault(r => r.RankID == (int)c["PaidRankID"]) ?? Rank.Default,
                              Period = new Period
                              {
                                  PeriodID = (int)per["PeriodID"],
                                  PeriodTypeID = (int)per["PeriodTypeID"],
                                  PeriodDescription = (string)per["PeriodDescription"],
                                  StartDate = (DateTime)per["StartDate"],
                                  EndDate = (DateTime)per["EndDate"],
                                  IsCurrentPeriod = (bool)per["IsCurrentPeriod"]
                              }
                          };
                      }));
            }

            // ToArray runs the lazy Select now, so any JSON cast failure surfaces inside this
            // method rather than at the caller.
            return models.ToArray();
        }
    }
}
