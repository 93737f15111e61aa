namespace ProxmoxVE
{
}
