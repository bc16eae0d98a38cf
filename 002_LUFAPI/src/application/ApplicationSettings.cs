// LUFAPI's settings: the service URLs, game id and keys that the requests read (written for the missing class).
namespace LUFAPI.application {
  public class ApplicationSettings {
    public static bool DO_DEBUG = false;
    public const string XML_ROOTNAME = "root";

    public static string STATESERVICE_XOR_KEY = "";
    public static bool FRIENDS_IS_ENCRYPTED = false;

    // LUFSettings.apply() switches slots by setting the instance fields, so these read them on each use.
    public static string STATESERVICE_URL { get { return Instance.ssURL; } }
    public static string STATESERVICE_GAME_ID { get { return Instance.gameId; } }

    private static ApplicationSettings instance;
    public static ApplicationSettings Instance {
      get {
        if (instance == null) instance = new ApplicationSettings();
        return instance;
      }
    }

    public string gameId = "";
    public string ssURL = "";
    public string codeValidationURL = "";
    public string soapHost = "";
    public string soapMethod = "";
    public string soapMethodXMLns = "";
    public string soapAction = "";
    public string tokenUrl = "";
    public string balanceUrl = "";
    public string depositUrl = "";
    public string withdrawUrl = "";
  }
}
