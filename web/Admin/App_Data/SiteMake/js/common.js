/* Site-wide script, included by every page's default user files. */
