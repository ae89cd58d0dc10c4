/*
 * Maps scene names to the build indices that menu code casts to int for Application.LoadLevel.
 */
using UnityEngine;
using UnityEngine.UI;

enum Scenes
{
	Start = 0,
	PlaySolo = 1,
    PlayNetwork = 2,
    Game = 3,
    Login = 4,
    Register = 5
}
