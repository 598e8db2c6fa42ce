// The tests share the desktop's settings and files, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
