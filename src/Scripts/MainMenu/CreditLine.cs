/*
 * One credit: a text id and the name formatted into that string.
 */
using System;

[Serializable]
public class CreditLine
{
    public int textId;
    public string creditee;
}
