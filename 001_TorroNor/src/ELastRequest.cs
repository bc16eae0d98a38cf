// The request LegoAPI.Fail retries or reports (written for the missing enum); NOTHING first, as lastRequest starts there.
public enum ELastRequest
{
	NOTHING,
	CHECK_SIGN_IN,
	LOAD_GAME,
	SAVE_COMMON_GAME,
	SAVE_PARLOUR_GAME,
	GET_LOG_IN_URL,
	BALANCE,
	WITHDRAW,
	DEPOSIT,
	FRIENDSHIPLIST
}
