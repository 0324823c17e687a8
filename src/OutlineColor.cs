namespace CoilHead;

// The colour of the watcher outlines, chosen under "Outline color".
internal enum OutlineColor { Red, Gold, Mint, White }
