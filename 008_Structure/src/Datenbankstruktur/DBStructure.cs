namespace Structure
{
}
