/*
 * Menu sheet with no behaviour beyond the MenuSheet base.
 */
using UnityEngine;


public class CookiesSheet : MenuSheet
{

}
