<?xml version="1.0" encoding="utf-8"?>
<!-- The Formatted view (read-only): the Standard view's HTML without milestones. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:import href="view:Standard.xslt"/>
	<xsl:variable name="showMilestones" select="false()"/>
</xsl:stylesheet>
