// Sign-in state of LegoAPI (written for the missing enum).
public enum ESignedIn
{
	PENDING,
	SIGNED_IN,
	NOT_SIGNED_IN
}
