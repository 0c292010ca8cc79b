/*
 * Contract for reading the Ixtano menu list and looking up one product by id.
 */
using System;
using System.Collections.Generic;
using Clients.Ixtano.Models;

namespace Clients.Ixtano.Interfaces
{
    public interface IMenuItemsClient
    {
        List<MenuItemDto> GetMenuItems();
        MenuItemDto GetProduct(Guid productId);
    }
}
