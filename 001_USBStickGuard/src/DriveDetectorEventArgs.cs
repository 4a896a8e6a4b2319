/*
 * Event data for a drive notification: a drive string plus Cancel and HookQueryRemove flags,
 * defaulted to empty and false.
 */
using System;

public class DriveDetectorEventArgs : EventArgs
{
    public bool Cancel;
    public string Drive;
    public bool HookQueryRemove;

    public DriveDetectorEventArgs()
    {
        Cancel = false;
        Drive = "";
        HookQueryRemove = false;
    }
}
