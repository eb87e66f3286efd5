namespace ObleZo
{
    // Where the backend writes: a PST file (no server), Office 365 or a live Exchange server.
    public enum enumLiveOffice365
    {
        SERVERLESS,
        OFFICE365,
        LIVEEXCHANGE
    }
}
