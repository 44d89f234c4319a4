/*
 * Copies the user id, user name, full name and email of a users-directory search result item into
 * a new DiscoveredServerUser, and throws ArgumentNullException for a null item.
 */
using System;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.DataDrivers.ExtendedMorphSdk.Model;

static class DiscoveredServerUserMapper
{
	public static DiscoveredServerUser ToDiscoveredServerUser(UsersDirectorySearchResultItemDto item)
	{
		if (item == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523359451));
		return new DiscoveredServerUser {
			                                UserId = item.UserId,
			                                UserName = item.UserName,
			                                FullName = item.FullName,
			                                Email = item.Email
		                                };
	}
}
