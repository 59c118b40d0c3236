namespace Resources2
{
    /// <summary>
    /// The program's hidden string table. Nothing is decoded: each id gives its own placeholder.
    /// </summary>
    public static class StringTable
    {
        public static string Nx1nXtn1ZX(int id)
        {
            return "<string-" + id + ">";
        }
    }
}
