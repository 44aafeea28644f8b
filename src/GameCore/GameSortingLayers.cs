/*
 * Holds sorting layer and tag names as static string fields, each equal to its field name, so code
 * can use them instead of literals.
 */
using UnityEngine;
namespace GameCore {
	//using as string
	public class GameSortingLayers {
		public static string Background = "Background", Character = "Character", Foreground = nameof(Foreground),
			Default = nameof(Default), Effect = nameof(Effect), Light = nameof(Light), UI = nameof(UI);
	}
	public static class GameTags {
		public static string Default = "Default", MainCamera = nameof(MainCamera), Player = nameof(Player), Respawn = nameof(Respawn);
	}
}
