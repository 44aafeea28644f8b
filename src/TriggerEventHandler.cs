using UnityEngine;

/// <summary>
/// Receives the other collider of a trigger enter or exit (see TriggerEventListener).
/// </summary>
public delegate void TriggerEventHandler(Collider other);
