using DorveBex.Common.Maps.API;
using DorveBex.Common.Maps.Models;
using static DorveBex.Common.Models.Item;
using System.Globalization;
using System.Resources;
using static DorveBex.Common.Maps.Models.APIReference;

namespace DorveBex.Common.Maps
{
  /// <summary>
  /// Wraps one MapClient to register device types, their menus and alarm levels, and to sync
  /// devices, actions and notifications with the map service.
  /// </summary>
  public class MapManager
  {
    private MapClient _mapClient;

    public MapManager(string apiUrl, string user, string password)
    {
      _mapClient = new MapClient(apiUrl, user, password);
    }

    /// <summary>
    /// Create item_type for the available devices
    /// </summary>
    /// <returns></returns>
    public bool CreateItemTypes(List<string> itemTypeCodes, out Dictionary<string, Guid> itemTypesCodesNames)
    {
      // Only a failed listing returns false. A type whose creation fails is left out of the
      // dictionary, so callers must check each code before using it.
      itemTypesCodesNames = new();
      if (!_mapClient.GetItemTypes(out List<MapItemType> itemTypes))
        return false;

      foreach (string code in itemTypeCodes)
      {
        // Names are matched by exact, case-sensitive equality. A new type gets the code as both
        // its name and its description.
        if (!itemTypes.Any(e => e.name == code))
        {
          if (CreateItemType(code, code, out Guid itemTypeId))
            itemTypesCodesNames[code] = itemTypeId;
        }
        else
        {
          var itemType = itemTypes.FirstOrDefault(e => e.name == code);
          if (itemType != null)
            itemTypesCodesNames[code] = itemType.id;
        }
      }
      return true;
    }

    /// <summary>
    /// Create an item_type in the MAP
    /// </summary>
    /// <param name="name">Name</param>
    /// <param name="description">Description</param>
    /// <returns></returns>
    private bool CreateItemType(string name, string description, out Guid itemTypeId)
    {
      bool ret = false;
      itemTypeId = Guid.Empty;

      MapItemType mapItemType = new MapItemType()
      {
        name = name,
        description = description
      };

      mapItemType = _mapClient.CreateItemType(mapItemType);

      if (mapItemType != null)
      {
        itemTypeId = mapItemType.id;
        ret = true;
      }

      return ret;
    }

    /// <summary>
    /// Create the item_types commands in the MAP
    /// </summary>
    /// <param name="itemTypesCommands"></param>
    public void CreateCommands(IEnumerable<KeyValuePair<Guid, Type>> itemTypesCommands)
    {
      // If the menu listing fails, no menus are created.
      if (_mapClient.GetItemTypeMenuItem(out List<ItemTypeMenuItem> itemTypeMenuItems))
      {
        foreach (var itemTypeCommands in itemTypesCommands)
        {
          // A type whose menu exists but is empty counts as having none, so its menu is built
          // again.
          if (!itemTypeMenuItems.Any(e => e.itemTypeId == itemTypeCommands.Key && e.menuitems.Any()))
            CreateMenuCommands(itemTypeCommands.Key, itemTypeCommands.Value);
        }
      }
    }

    /// <summary>
    /// Create the menu_items commands and the item_type commands in the MAP
    /// </summary>
    /// <param name="itemTypeId"></param>
    /// <param name="commandsEnumType"></param>
    /// <returns></returns>
    private void CreateMenuCommands(Guid itemTypeId, Type commandsEnumType)
    {
      List<ItemTypeMenuItemChild> childs = new List<ItemTypeMenuItemChild>();
      // Each enum member becomes one menu item. Its action is the member name and its label is the
      // localized text, falling back to that name. An enum with no members produces an empty menu,
      // which the next CreateCommands call rebuilds.
      foreach (var action in Enum.GetValues(commandsEnumType))
      {
        var menuItem = new MenuItem() { action = action.ToString(), name = GetLocalizedText(action.ToString()!) };

        MenuItem mapItemMenuItem = _mapClient.CreateMenuItem(menuItem);
        // Every entry gets order 0, so no display order is imposed.
        childs.Add(new ItemTypeMenuItemChild { menuitemId = mapItemMenuItem.id, order = 0});
      }
      var itemTypeMenuItem = new ItemTypeMenuItem();
      itemTypeMenuItem.itemTypeId = itemTypeId;
      itemTypeMenuItem.menuitems = childs.ToArray();
      _mapClient.CreateItemTypeMenuItem(itemTypeMenuItem);
    }

    /// <summary>
    /// Create the alarm_status levels for each itemType
    /// </summary>
    /// <param name="itemTypesCodesIds"></param>
    public void CreateAlarmStatus(Dictionary<string, Guid> itemTypesCodesIds)
    {
      // Seven levels run from priority 6 (Normal) down to 1 (Alarm). A lower number means a more
      // urgent alarm. Partial and Armed share priority 2 and the colour Orange.
      List<AlarmStatus> alarmStatuss = new List<AlarmStatus>();
      AlarmStatus alarmstat = new AlarmStatus();
      alarmstat.name = StatusType.Normal.ToString();
      alarmstat.priority = 6;
      alarmstat.color = "Green";
      alarmStatuss.Add(alarmstat);
      alarmstat = new AlarmStatus();
      alarmstat.name = StatusType.Active.ToString();
      alarmstat.priority = 5;
      alarmstat.color = "LightGreen";
      alarmStatuss.Add(alarmstat);
      alarmstat = new AlarmStatus();
      alarmstat.name = StatusType.Inhibited.ToString();
      alarmstat.priority = 4;
      alarmstat.color = "LightBlue";
      alarmStatuss.Add(alarmstat);
      alarmstat = new AlarmStatus();
      alarmstat.name = StatusType.Isolated.ToString();
      alarmstat.priority = 3;
      alarmstat.color = "Blue";
      alarmStatuss.Add(alarmstat);
      alarmstat = new AlarmStatus();
      alarmstat.name = StatusType.Partial.ToString();
      alarmstat.priority = 2;
      alarmstat.color = "Orange";
      alarmStatuss.Add(alarmstat);
      alarmstat = new AlarmStatus();
      alarmstat.name = StatusType.Armed.ToString();
      alarmstat.priority = 2;
      alarmstat.color = "Orange";
      alarmStatuss.Add(alarmstat);
      alarmstat = new AlarmStatus();
      alarmstat.name = StatusType.Alarm.ToString();
      alarmstat.priority = 1;
      alarmstat.color = "Red";
      alarmStatuss.Add(alarmstat);

      foreach (var itemType in itemTypesCodesIds)
      {
        ItemTypeAlarmStatus itemTypeAlarmstatus = new ItemTypeAlarmStatus();
        itemTypeAlarmstatus.ItemType = itemType.Key;
        itemTypeAlarmstatus.ItemTypeId = itemType.Value;
        // Every item type receives the same set of levels.
        itemTypeAlarmstatus.StatusList = alarmStatuss.ToArray();
        _mapClient.PutAlarmStatus(itemTypeAlarmstatus, itemType.Value);
      }
    }

    /// <summary>
    /// Create a map item in the server
    /// </summary>
    /// <param name="mapItem">MapItem</param>
    /// <returns></returns>
    public MapItem? CreateMapItem(MapItem mapItem)
    {
      return _mapClient.CreateItem(mapItem);
    }

    /// <summary>
    /// Get map items in the server
    /// </summary>
    /// <returns></returns>
    public List<MapItem>? GetMapItems()
    {
      return _mapClient.GetItems();
    }

    /// <summary>
    /// Get maps in the server
    /// </summary>
    /// <returns></returns>
    public List<Map>? GetMaps()
    {
      return _mapClient.GetMaps();
    }

    /// <summary>
    /// Update MapItems in the server
    /// Returns whether each mapItem was updated in the server
    /// </summary>
    /// <param name="mapItems">MapItems to update</param>
    /// <returns></returns>
    public Dictionary<Guid, bool> UpdateItems(IEnumerable<MapItem> mapItems)
    {
      Dictionary<Guid, bool> res = new Dictionary<Guid, bool>();
      foreach (var mapItem in mapItems)
      {
        var itemAPI = _mapClient.ModifyItem(mapItem);
        // Entries are keyed by item id, so a repeated id keeps only the outcome of its last
        // update.
        res[mapItem.id]= itemAPI != null;
      }
      
      return res;
    }

    /// <summary>
    /// Delete MapItems in the server
    /// </summary>
    /// <param name="itemIds">Ids of the MapItems to be deleted</param>
    public void DeleteItems(IEnumerable<Guid> itemIds)
    {
      foreach (var itemId in itemIds)
      {
        _mapClient.DeleteItem(itemId.ToString());
      }
    }

    /// <summary>
    /// Get all the panel actions after the time 'lastActionTime'
    /// </summary>
    /// <param name="lastActionTime"></param>
    /// <returns></returns>
    public Dictionary<Guid, string> GetPanelActions(DateTime lastActionTime)
    {
      var res = new Dictionary<Guid, string>();
      // Sorting by time lets later actions overwrite earlier ones, so only the newest action per
      // item survives. For example, "Arm" then "Disarm" on one item yields "Disarm".
      var actionEvents = _mapClient.GetPanelActions(lastActionTime).OrderBy(e => e.actionTime).ToList();

      foreach (ActionEvent actionEvent in actionEvents)
      {
        res[actionEvent.itemId] = actionEvent.action;
      }

      return res;
    }

    /// <summary>
    /// Notify an info or a error message
    /// </summary>
    /// <param name="message"></param>
    /// <param name="isError"></param>
    /// <returns></returns>
    public void AddNotification(string message, bool isError = false)
    {
      var notification = new Notification();
      // Each notification gets a fresh id, even when the message repeats.
      notification.id = Guid.NewGuid().ToString();
      notification.content = message;
      notification.closable = true;
      notification.duration = 5000;
      notification.isError = isError;

      _mapClient.AddNotification(notification);
    }

    public static string? GetLocalizedText(string resourceName)
    {
      try
      {
        CultureInfo culture = CultureInfo.CurrentCulture;
        var text = Properties.UIMessagesAndLabels.ResourceManager.GetString(resourceName, culture);
        // A missing or empty resource falls back to the key itself, while an exception yields an
        // empty string.
        return string.IsNullOrEmpty(text) ? resourceName : text;
      }
      catch (Exception)
      {
        return string.Empty;
      }
    }
  }
}
