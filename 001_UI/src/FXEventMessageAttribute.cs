/*
 * Attribute holding a single message id string, read back through MessageId.
 */
using System;
public class FXEventMessageAttribute:Attribute
{
	string messageId = string.Empty;
	
	public FXEventMessageAttribute( string id )
	{
		messageId = id;
	}
	
	public string MessageId{ get{ return messageId;}}
}
