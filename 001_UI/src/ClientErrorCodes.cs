/// <summary>
/// Names six status codes as public static int fields, such as 420 for token expiry and 430 for
/// maintenance mode.
/// </summary>
public class ClientErrorCodes
{
    public ClientErrorCodes()
    {
    }

    public static int TOKEN_EXPIRE_STATUS_CODE = 420;
    public static int STATUS_MAINTENANCE_MODE = 430;
    public static int STATUS_FORCE_UPDATE = 440;
    public static int INVALID_SESSION_FORCE_LOGOUT = 450;
    public static int CONFLICT = 409;
    public static int FORBIDDEN = 403; 
}
