namespace DrasaFen
{
    public enum BelraRioErrorCode
    {
        // Assorted values (mostly externally determined)
        Canceled = 1166,
        Unexpected = 4100,
        CreateUser = 4101,
        NoUserAndNoneCurrent = 4102,
        NotFound = 2099,
    }
}
