/*
 * Declares an EntityInfo specialised for UIWindow, adding no members of its own.
 */
using UnityEngine;

namespace GameCore
{
	public class UIWindowInfo : EntityInfo<UIWindow>
	{
	}
}
