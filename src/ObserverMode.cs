namespace CoilHead;

// Who can freeze the player, chosen under "Who can freeze you". Players mode needs a lobby.
internal enum ObserverMode { Everyone, Players, NPCs }
