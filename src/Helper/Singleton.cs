namespace Ellemex.Recode.Helper
{
  public abstract class Singleton<T> where T : class, new()
  {
    #region Fields

    private static T _instance;

    #endregion

    #region Constructors

    protected Singleton() { }

    #endregion

    #region Properties

    /// <summary>
    /// Get the singleton instance.
    /// </summary>
    public static T Instance
    {
      get
      {
        // Uses lazy initialization.
        // Note: this is not thread safe.
        return _instance ?? (_instance = new T());
      }
    }

    #endregion
  }
}
