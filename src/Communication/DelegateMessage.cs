namespace LOCKet.Communication
{
  public delegate void DelegateMessage(string Reply);
}
