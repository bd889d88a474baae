// Stand-in for the main application XSOverlay.exe, a whole program that is not rebuilt here:
// it only runs until it is killed.
System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
