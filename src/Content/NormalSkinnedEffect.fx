// Placeholder effect for the stand-in renderer: one technique, one pass.
technique Main
{
    pass P0
    {
    }
}
