using System;
using System.Linq;
using System.Threading.Tasks;
using TeltaLor.WebService;
using Mobile.Core.Helpers;
using Mobile.Core.Models;
using Mobile.Core.Services.Solnenia;

namespace Mobile.Core.Services
{
    /// <summary>
    /// Company news, the customer wall, volumes and ranks.
    /// </summary>
    public partial class TeltaLorService : IDataService
    {
        /// <summary>
        /// The ranks last read from the back office, for ClassifyRankID.
        /// </summary>
        private Rank[] _ranks;

        #region Company news

        /// <summary>
        /// The company's news headlines of every department, newest first (SOAP GetCompanyNews),
        /// cached for an hour under CompanyNewsSummaries_{customer}.
        /// </summary>
        public async Task<CompanyNewsItem[]> GetCompanyNewsSummariesAsync(int customerID)
        {
            return await App.Cache.GetAsync(string.Format("CompanyNewsSummaries_{0}", customerID), CacheInterval.Hours(1), async () =>
            {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetCompanyNewsAsync(new GetCompanyNewsRequest
                {
                    CustomerID = customerID,
                    DepartmentType = 0
                }));

                return (response.CompanyNews ?? new CompanyNewsResponse[0])
                    .OrderByDescending(c => c.CreatedDate)
                    .Select(c => new CompanyNewsItem
                    {
                        CompanyNewsItemID = c.NewsID,
                        Title = c.Description,
                        CreatedDate = c.CreatedDate,
                        IsRead = c.IsRead,
                    })
                    .ToArray();
            });
        }

        /// <summary>
        /// One news item with its HTML body (SOAP GetCompanyNewsItem), cached for six hours under
        /// CompanyNewsItem_{customer}_{id}. The back office counts it as read from then on, so the
        /// customer's headlines are read again.
        /// </summary>
        public async Task<CompanyNewsItem> GetCompanyNewsItemAsync(int customerID, int companyNewsItemID)
        {
            return await App.Cache.GetAsync(string.Format("CompanyNewsItem_{0}_{1}", customerID, companyNewsItemID), CacheInterval.Hours(6), async () =>
            {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetCompanyNewsItemAsync(new GetCompanyNewsItemRequest
                {
                    CustomerID = customerID,
                    NewsID = companyNewsItemID
                }));
                await App.Cache.InvalidateAsync("CompanyNewsSummaries_{0}", customerID);

                return new CompanyNewsItem
                {
                    CompanyNewsItemID = response.NewsID,
                    Title = response.Description,
                    Body = response.Content,
                    CreatedDate = response.CreatedDate,
                };
            });
        }

        #endregion

        #region Customer wall

        /// <summary>
        /// The newest batchSize wall entries, or those up to startDate when paging back (SOAP
        /// GetCustomerWall), cached for five minutes under
        /// CustomerWall_{customer}_{batchSize}_{startDate}.
        /// </summary>
        public async Task<CustomerWallItem[]> GetCustomerWallItemsAsync(int customerID, int batchSize = 50, DateTime? startDate = null)
        {
            var cachekey = string.Format("CustomerWall_{0}_{1}_{2}", customerID, batchSize, startDate.HasValue ? startDate.Value.Ticks.ToString() : "latest");
            return await App.Cache.GetAsync(cachekey, CacheInterval.Minutes(5), async () =>
            {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetCustomerWallAsync(new GetCustomerWallRequest
                {
                    CustomerID = customerID,
                    BatchSize = batchSize,
                    StartDate = startDate
                }));

                return (response.CustomerWallItems ?? new CustomerWallItemResponse[0]).Select(c => new CustomerWallItem
                {
                    CustomerWallItemID = c.CustomerWallItemID,
                    CustomerID = c.CustomerID,
                    EntryDate = c.EntryDate,
                    Text = c.Text,
                    Field1 = c.Field1,
                    Field2 = c.Field2,
                    Field3 = c.Field3,
                }).ToArray();
            });
        }

        #endregion

        #region Volumes and ranks

        /// <summary>
        /// The customer's volumes, rank and paid rank for a period of periodTypeID, the current
        /// one without periodID (SOAP GetVolumes), cached for fifteen minutes under
        /// Volumes_{customer}_{periodType}_{period}. A period without volumes gives all zeros.
        /// </summary>
        public async Task<VolumeCollection> GetCustomerVolumesAsync(int customerID, int periodTypeID, int? periodID = null)
        {
            var cachekey = string.Format("Volumes_{0}_{1}_{2}", customerID, periodTypeID, periodID.HasValue ? periodID.Value.ToString() : "current");
            return await App.Cache.GetAsync(cachekey, CacheInterval.Minutes(15), async () =>
            {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetVolumesAsync(new GetVolumesRequest
                {
                    CustomerID = customerID,
                    PeriodType = periodTypeID,
                    PeriodID = periodID
                }));

                var volumes = VolumeCollection.Empty;
                volumes.CustomerID = customerID;

                var data = (response.Volumes ?? new VolumeResponse[0]).FirstOrDefault();
                if (data == null)
                    return volumes;

                volumes.Period = new Period
                {
                    PeriodTypeID = data.PeriodType,
                    PeriodID = data.PeriodID,
                    PeriodDescription = data.PeriodDescription,
                };
                volumes.Rank = new Rank { RankID = data.RankID, RankDescription = data.RankDescription };
                volumes.PaidRank = new Rank { RankID = data.PaidRankID, RankDescription = data.PaidRankDescription };

                // The buckets the back office answers (1 to 60) are copied by number.
                for (var i = 1; i <= 60; i++)
                {
                    var value = typeof(VolumeResponse).GetProperty("Volume" + i).GetValue(data);
                    typeof(VolumeCollection).GetProperty("Volume" + i).SetValue(volumes, value);
                }

                return volumes;
            });
        }

        /// <summary>
        /// Every rank the back office holds, lowest first (OData Ranks), cached for a day under
        /// Ranks.
        /// </summary>
        public async Task<Rank[]> GetRanksAsync()
        {
            var ranks = await App.Cache.GetAsync("Ranks", CacheInterval.Days(1), async () =>
            {
                var request = new ODataRequest(rowcount: 0)
                {
                    Entity = "Ranks",
                    OrderBy = "RankID",
                };

                var data = EnsureSuccess(await SolneniaApi.OData2().GetAsync(request));
                return data.Select(c => c.ToObject<Rank>()).ToArray();
            });

            _ranks = ranks;
            return ranks;
        }

        /// <summary>
        /// The rank description of rankID among the ranks the back office holds (GetRanksAsync);
        /// empty for an ID it does not hold, or when the ranks can't be read.
        /// </summary>
        public string ClassifyRankID(int rankID)
        {
            var ranks = _ranks;
            if (ranks == null)
            {
                try
                {
                    ranks = AsyncHelper.RunSync(() => GetRanksAsync());
                }
                catch (Exception ex)
                {
                    App.Logger.Warn(ex);
                    return string.Empty;
                }
            }

            var rank = ranks.FirstOrDefault(c => c.RankID == rankID);
            return rank != null ? rank.RankDescription : string.Empty;
        }

        /// <summary>
        /// The rank the customer was paid as in a period (the current one without periodID), from
        /// the volumes of that period (GetCustomerVolumesAsync). Rank.Default when the period has
        /// none.
        /// </summary>
        public async Task<Rank> GetCustomerPaidRankAsync(int customerID, int periodTypeID, int? periodID = null)
        {
            var volumes = await GetCustomerVolumesAsync(customerID, periodTypeID, periodID);
            return volumes.PaidRank ?? Rank.Default;
        }

        /// <summary>
        /// Whether the customer meets a rank in the current qualification period, with each
        /// requirement (SOAP GetRankQualifications), cached for fifteen minutes under
        /// RankQualifications_{customer}_{rank}.
        /// </summary>
        public async Task<CustomerRankQualification> GetCustomerRankQualificationsAsync(int customerID, int rankID)
        {
            return await App.Cache.GetAsync(string.Format("RankQualifications_{0}_{1}", customerID, rankID), CacheInterval.Minutes(15), async () =>
            {
                var response = EnsureSuccess(await SolneniaApi.WebService().GetRankQualificationsAsync(new GetRankQualificationsRequest
                {
                    CustomerID = customerID,
                    PeriodType = PeriodType.QualificationPeriod,
                    RankID = rankID
                }));

                return new CustomerRankQualification
                {
                    CustomerID = response.CustomerID,
                    RankID = response.RankID,
                    RankDescription = response.RankDescription,
                    IsQualified = response.Qualifies,
                    Requirements = (response.Qualifications ?? new QualificationResponse[0]).Select(c => new RankRequirement
                    {
                        Description = c.QualificationDescription,
                        RequiredValue = c.Required,
                        ActualValue = c.Actual,
                        Completed = c.Completed,
                        IsQualified = c.Qualifies,
                    }).ToArray(),
                };
            });
        }

        #endregion
    }
}
