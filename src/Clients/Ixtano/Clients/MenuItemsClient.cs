using System;
using System.Collections.Generic;
using System.Linq;
using Clients.Ixtano.Interfaces;
using Clients.Ixtano.Models;
using LazyCache;
using Serilog;

namespace Clients.Ixtano.Clients
{
    public class MenuItemsClient : IMenuItemsClient
    {
        /// <summary>
        /// An absolute expiry counted from the first load, not from the last read.
        /// </summary>
        private static readonly TimeSpan CacheTime = TimeSpan.FromMinutes(5);
        private readonly IIxtanoConfig _config;
        private readonly ILogger _logger;
        private readonly IAppCache _appCache;

        public MenuItemsClient(IIxtanoConfig config, ILogger logger, IAppCache appCache)
        {
            _config = config;
            _logger = logger;
            _appCache = appCache;
        }

        public List<MenuItemDto> GetMenuItems()
        {
            // Not cached. Every call fetches the list again.
            return IxtanoList.Get<MenuItemDto>(_logger, _config.MenuUrl, _config.MenuToken);
        }

        /// <summary>The product from the menu list, which is kept in the app cache for a few minutes; null when not found.</summary>
        public MenuItemDto GetProduct(Guid productId)
        {
            // The url and token are part of the key, so changed settings never reuse a list
            // fetched with the old ones.
            var key = "Ixtano.MenuItems|" + _config.MenuUrl + "|" + _config.MenuToken;
            var items = _appCache.GetOrAdd(key, GetMenuItems, DateTimeOffset.Now.Add(CacheTime));
            if (items.Count == 0)
            {
                // An empty list is fetched again on the next call instead of being kept five
                // minutes. A menu that really is empty is therefore refetched on every call.
                _appCache.Remove(key); // do not keep a failed answer
            }
            // With duplicate ids the first match wins.
            var product = items.FirstOrDefault(item => item.Id == productId);
            if (product == null)
            {
                _logger.Warning("Ixtano: товар {ProductId} не найден", productId);
                return null;
            }
            // a copy, so that a caller filling in blanks does not change the cached list
            return new MenuItemDto { Id = product.Id, Name = product.Name, Ikpu = product.Ikpu, Units = product.Units, PackageCode = product.PackageCode };
        }
    }
}
