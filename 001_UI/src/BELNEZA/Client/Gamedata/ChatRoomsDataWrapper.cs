/*
 * Finds chat room rows by ID or by IsPrivate value with linear scans of Items, and caches the list
 * of room IDs.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public class ChatRoomsDataWrapper : BaseGameData<ChatRoomsData, string>
	{
		private List<string> _keys = new List<string>();

		public ChatRoomsDataWrapper()
		{
		}

		public ChatRoomsData GetUnitModelByID(string id)
		{
			foreach (var chatRomData in Items)
			{
                if (chatRomData.Id == id)
					return chatRomData;
			}
			return null;
		}

		public ChatRoomsData GetUnitModelByType(int type)
		{
            foreach (var chatRomData in Items)
            {
                // Matches on IsPrivate, so passing ChatRoomsData.TYPE.GUILD returns the first room
                // whose IsPrivate is 2.
                if (chatRomData.IsPrivate == type)
                    return chatRomData;
            }
            return null;
		}

		public List<string> GetKeys()
		{
            // Fills only when empty, so an empty Items is rescanned on every call, and changes to
            // Items after filling are not seen.
            if (_keys == null || _keys.Count < 1)
            {
                foreach (var chatRomData in Items)
                {
                    _keys.Add(chatRomData.Id);
                }
            }
			return _keys;
		}
	}
}
