/// <summary>
/// Callback shapes for a finished AdSession, a bool, AdContent, and a SendQueue response with its
/// request id.
/// </summary>
internal delegate void AdRequestCallback(AdSession session);

internal delegate void BoolCallback(bool value);

internal delegate void ResultCallback(AdContent content);

internal delegate void SendResponseCallback<T>(TalneVel.Utils.SendQueue<T>.SendingResponse response, ulong requestId);
