namespace PCJobs.Model
{
}
