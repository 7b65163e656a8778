/*
 * One friend record built from social friend-list responses.
 */
using System;


public class FriendsData
{

    public string uid;
    public bool isPlayer;

    public string first_name;
    public string picture_url;

    public DateTime last_visit;
    public int unlockedLevel;

}
